// The stand-in's assembly settings: the host program reads the entities' DXF names and LIST text.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AcadHost")]
