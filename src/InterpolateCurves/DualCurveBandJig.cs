using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace MELROLOR.InterpolateCurves
{
    /// <summary>
    /// Jig for the band between two curves: each ratio is a band line, 0 on the first curve and 1
    /// on the second, and the active ratio follows the cursor between its neighbours.
    /// </summary>
    public class DualCurveBandJig : DrawJig
    {
        private readonly List<Point3d> _pts1 = new List<Point3d>();
        private readonly List<Point3d> _pts2 = new List<Point3d>();
        private int _active;

        public List<double> SegmentParams { get; }

        public DualCurveBandJig(Curve curve1, Curve curve2, List<double> ratios, int segments)
        {
            SegmentParams = ratios;
            // Both curves are sampled at the same parameter steps, ends included, and samples
            // are paired by index.
            for (int i = 0; i <= segments; i++)
            {
                double t = (double)i / segments;
                _pts1.Add(curve1.GetPointAtParameter(curve1.StartParam + (curve1.EndParam - curve1.StartParam) * t));
                _pts2.Add(curve2.GetPointAtParameter(curve2.StartParam + (curve2.EndParam - curve2.StartParam) * t));
            }
        }

        public DualCurveBandJig SetActiveGrip(int index)
        {
            _active = index;
            return this;
        }

        /// <summary>Asks for a point on the band; returns the inner ratio nearest to it, or -1 to finish.</summary>
        public int SelectGrip(Editor ed)
        {
            PromptPointOptions opts = new PromptPointOptions("\n点取要移动的分段线（回车结束）：");
            opts.AllowNone = true;
            PromptPointResult res = ed.GetPoint(opts);
            if (res.Status != PromptStatus.OK)
                return -1;
            double t = RatioAt(res.Value);
            int best = -1;
            for (int i = 1; i < SegmentParams.Count - 1; i++)
            {
                if (best < 0 || Math.Abs(SegmentParams[i] - t) < Math.Abs(SegmentParams[best] - t))
                    best = i;
            }
            return best;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            PromptPointResult res = prompts.AcquirePoint(new JigPromptPointOptions("\n拖动分段线到新位置："));
            if (res.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            // The ratio stays between its neighbours, so the band lines keep their order.
            double low = _active > 0 ? SegmentParams[_active - 1] : 0.0;
            double high = _active < SegmentParams.Count - 1 ? SegmentParams[_active + 1] : 1.0;
            double t = Math.Min(high, Math.Max(low, RatioAt(res.Value)));
            if (t == SegmentParams[_active])
                return SamplerStatus.NoChange;
            SegmentParams[_active] = t;
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            foreach (double t in SegmentParams)
            {
                using (Polyline pl = new Polyline())
                {
                    for (int k = 0; k < _pts1.Count; k++)
                    {
                        Point3d p = _pts1[k] + (_pts2[k] - _pts1[k]) * t;
                        pl.AddVertexAt(k, new Point2d(p.X, p.Y), 0, 0, 0);
                    }
                    draw.Geometry.Draw(pl);
                }
            }
            return true;
        }

        /// <summary>
        /// Where a point lies across the band: its fraction along the nearest cross segment from
        /// the first curve's sample to the second's, from 0 to 1.
        /// </summary>
        private double RatioAt(Point3d p)
        {
            double best = 0.0, bestDist = double.MaxValue;
            for (int k = 0; k < _pts1.Count; k++)
            {
                Vector3d across = _pts2[k] - _pts1[k];
                double len2 = across.DotProduct(across);
                double t = len2 > 0 ? Math.Min(1.0, Math.Max(0.0, (p - _pts1[k]).DotProduct(across) / len2)) : 0.0;
                double dist = p.DistanceTo(_pts1[k] + across * t);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = t;
                }
            }
            return best;
        }
    }
}
