using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

namespace MELROLOR.ConcaveHullCleaner
{
    public static class ConcaveHull
    {
        // Hàm rút trích cạnh biên (Áp dụng Interior Edge Check)
        public static List<(Point2d P1, Point2d P2)> GetConcaveEdges(List<Point2d> points, int k)
        {
            var edgeCountMap = new Dictionary<string, int>();
            var allEdges = new List<(Point2d, Point2d)>();

            for (int i = 0; i < points.Count; i++)
            {
                Point2d origin = points[i];
                // Lấy k điểm lân cận gần nhất làm cạnh
                var neighbors = points.Where((p, idx) => idx != i)
                                      .OrderBy(p => origin.GetDistanceTo(p))
                                      .Take(k);

                foreach (var neighbor in neighbors)
                {
                    // Edges are keyed by exact coordinates, so two nearly equal points give
                    // different keys and count as separate edges.
                    string key = EdgeKey(origin, neighbor);
                    if (!edgeCountMap.ContainsKey(key))
                    {
                        edgeCountMap[key] = 0;
                        allEdges.Add((origin, neighbor));
                    }
                    // An edge reaches 2 when each endpoint lists the other among its k nearest;
                    // edges only one side picked stay at 1 and are kept as the border.
                    edgeCountMap[key]++;
                }
            }

            // Cạnh biên thực sự (Exterior Edges) sẽ chỉ xuất hiện 1 lần trong Map
            return allEdges.Where(e => edgeCountMap[EdgeKey(e.Item1, e.Item2)] == 1).ToList();
        }

        /// <summary>
        /// Orders endpoints by X, then Y, so both directions give one key, e.g. (3,1)-(1,2) becomes
        /// "1,2-3,1".
        /// </summary>
        private static string EdgeKey(Point2d a, Point2d b)
        {
            // Sắp xếp thứ tự cạnh để đảm bảo A-B và B-A tạo ra cùng 1 Key
            if (a.X < b.X || (a.X == b.X && a.Y < b.Y))
                return $"{a.X},{a.Y}-{b.X},{b.Y}";
            return $"{b.X},{b.Y}-{a.X},{a.Y}";
        }

        // Dựng Polyline LWPolyline từ tập hợp các cạnh
        public static Polyline BuildPolylineFromEdges(List<(Point2d P1, Point2d P2)> edges)
        {
            var graph = new Dictionary<Point2d, List<Point2d>>();
            foreach (var edge in edges)
            {
                if (!graph.ContainsKey(edge.P1)) graph[edge.P1] = new List<Point2d>();
                if (!graph.ContainsKey(edge.P2)) graph[edge.P2] = new List<Point2d>();
                graph[edge.P1].Add(edge.P2);
                graph[edge.P2].Add(edge.P1);
            }

            var visited = new HashSet<Point2d>();
            var polyPoints = new List<Point2d>();

            // Starts from an arbitrary vertex and walks to the first unvisited neighbour each
            // time; the walk stops at the first vertex with no unvisited neighbour, so branches or
            // separate loops are left out of the result. Throws if edges is empty.
            var current = graph.Keys.First();
            while (true)
            {
                polyPoints.Add(current);
                visited.Add(current);
                var candidates = graph[current].Where(p => !visited.Contains(p)).ToList();
                if (candidates.Count == 0) break;
                current = candidates[0];
                // Caps the outline at about 10001 vertices.
                if (polyPoints.Count > 10000) break; // Chống lặp vô hạn
            }

            var pline = new Polyline();
            for (int i = 0; i < polyPoints.Count; i++)
            {
                pline.AddVertexAt(i, polyPoints[i], 0.0, 0.0, 0.0);
            }
            // Closing adds the segment back from the last vertex to the first.
            pline.Closed = true;
            return pline;
        }
    }
}
