/*
 * Scatters circles along each input curve inside one locked document and one DBTrans. Each curve
 * is sampled at jittered distances; at every sample, pointsPerSample candidates are pushed
 * sideways by a random amount whose limit grows along the curve, turned up to ±30°, and accepted
 * with a probability built from a Perlin noise value, an exponential fall-off with offset, a
 * fade-in near the start and a decay near the end. Accepted candidates are also tested against one
 * SpatialHash shared by all curves. The ObjectIds of the created circles are returned in creation
 * order.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using IFoxCAD.Cad;
using Autodesk.AutoCAD.ApplicationServices.Core;
using MELROLOR.BaseTools;

namespace MELROLOR.StarlitSky
{
    /// <summary>
    /// 终极路径画笔 - 实现星空吊顶效果
    /// 技术核心: 沿路径生成随机散点场 + 线性权重偏移 + 空间斥力 + 噪声密度图 + 衰减 + 首尾渐变
    /// </summary>
    public static class AdvancedPathBrush
    {
        /// <summary>
        /// 生成星空吊顶效果 - 专业版
        /// </summary>
        /// <param name="curves">输入路径曲线集合</param>
        /// <param name="sampleStep">采样步长</param>
        /// <param name="minOffset">最小偏移距离</param>
        /// <param name="maxOffset">最大偏移距离</param>
        /// <param name="pointsPerSample">每个采样点生成的种子数量</param>
        /// <param name="decayFactor">偏移衰减系数</param>
        /// <param name="smallRadius">小星星半径</param>
        /// <param name="largeRadius">大星星半径</param>
        /// <param name="largeRatio">大星星比例</param>
        /// <param name="headRatio">首部渐变范围</param>
        /// <param name="tailRatio">尾部衰减范围</param>
        /// <param name="tailDecay">尾部散射衰减强度</param>
        /// <returns>生成的星星ObjectId集合</returns>
        public static List<ObjectId> GenerateStarCeilingNatural(
            List<Curve> curves,
            double sampleStep,
            double minOffset,
            double maxOffset,
            int pointsPerSample,
            double decayFactor,
            double smallRadius,
            double largeRadius,
            double largeRatio,
            double headRatio,
            double tailRatio,
            double tailDecay)
        {
            // 随机步长抖动参数
            const double stepJitterFactor = 0.3; // 步长抖动系数(0.0-1.0)
            
            // 随机角度抖动范围 (±30度)
            const double randomAngleRange = 30.0 * Math.PI / 180.0;
            
            // 噪声密度图，范围0~1
            var noise = new PerlinNoise(42);
            const double noiseScale = 0.01; // 噪声缩放比例
            
            // Created without a seed, so the scatter differs between runs, while the noise object
            // is built from the same constant on every call.
            var random = new Random();
            var starObjectIds = new List<ObjectId>();
            // Cell size is twice the larger radius plus 6; radii 2 and 5 give 16.
            var spatialHash = new SpatialHash(Math.Max(smallRadius, largeRadius) * 2 + 6);

            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            using (var tr = new DBTrans())
            {
                foreach (var curve in curves)
                {
                    // sampleStep must be positive, since the sampling loop ends only when distance
                    // passes this length.
                    var totalLength = curve.GetDistanceAtParameter(curve.EndParam);
                    // The tail zone is the last length × tailRatio of the curve: with length 1000
                    // and tailRatio 0.2, a sample at 900 has 100 left, so its factor is 1 −
                    // 100/200 = 0.5 and probability is scaled by e^(−0.5·tailDecay); a tailRatio
                    // of 0 means the tail test never passes.
                    var tailStartDistance = totalLength * tailRatio; // 尾部范围起始距离
                    // A headRatio of 0 likewise means the head test never passes, so it never
                    // divides by zero.
                    var headEndDistance = totalLength * headRatio; // 首部渐变范围结束距离
                    
                    // 沿着路径进行采样，使用随机步长
                    for (double distance = 0; distance <= totalLength; distance += sampleStep)
                    {
                        // 随机步长抖动：在原始步长基础上进行随机扰动
                        var stepJitter = sampleStep * stepJitterFactor;
                        // 确保距离在合理范围内
                        var sampleDistance = Clamp(distance + (random.NextDouble() * 2 - 1) * stepJitter, 0, totalLength);
                        
                        // The sample is the loop distance moved by up to ±30% of the step and
                        // clamped to the curve: step 10 at distance 40 lands somewhere in 37 to
                        // 43.
                        var param = curve.GetParameterAtDistance(sampleDistance);
                        var centerPoint = curve.GetPointAtParameter(param);
                        
                        // 获取当前采样点的切线方向和平面法线方向
                        var tangent = curve.GetFirstDerivative(param).GetNormal();
                        // Crossing Z with the tangent gives the in-plane direction 90° to the left
                        // of travel, so offsets assume a curve lying in or parallel to the XY
                        // plane.
                        var planeNormal = Vector3d.ZAxis; // 优先采用默认XY平面法线方向
                        
                        // 获取垂直方向
                        var perpendicular = planeNormal.CrossProduct(tangent).GetNormal();
                        
                        // 距离比例，用于线性偏移权重计算
                        var distanceRatio = sampleDistance / totalLength;
                        
                        // 计算偏移范围，使用线性权重插值
                        var currentMaxOffset = minOffset + (maxOffset - minOffset) * distanceRatio;
                        
                        // 在采样点附近生成多个随机点
                        for (var i = 0; i < pointsPerSample; i++)
                        {
                            // 决定星星大小
                            var isLargeStar = random.NextDouble() < largeRatio;
                            // A candidate is large with probability largeRatio; 0.1 makes about
                            // one in ten large.
                            var starRadius = isLargeStar ? largeRadius : smallRadius;
                            
                            // 应用线性权重偏移：偏移幅度 = 最小偏移 + (最大偏移-最小偏移) × (归一化距离)
                            // 随机散射衰减：大星轶偏移更小
                            var randomOffsetMax = currentMaxOffset * (isLargeStar ? 0.4 : 1.0); // 大星轶偏移幅度更小
                            // The limit grows linearly from minOffset at the start to maxOffset at
                            // the end; with 5 and 50 at halfway it is 27.5, so a small star moves
                            // up to ±27.5 and a large one up to ±11.
                            var offsetAmount = (random.NextDouble() * 2 - 1) * randomOffsetMax;
                            
                            // 添加随机角度抖动
                            var randomAngle = (random.NextDouble() * 2 - 1) * randomAngleRange;
                            
                            // 生成带角度抖动的偏移向量
                            var randomRotation = Matrix3d.Rotation(randomAngle, Vector3d.ZAxis, centerPoint);
                            // Transforming a vector ignores the matrix's base point, so only the
                            // turn about Z matters here.
                            var offsetDirection = perpendicular.TransformBy(randomRotation).GetNormal();
                            var starCenter = centerPoint + offsetDirection.MultiplyBy(offsetAmount);
                            
                            // 计算噪声值作为生成概率：噪声越高，生成概率越大
                            var noiseValue = noise.Noise(starCenter.X * noiseScale, starCenter.Y * noiseScale);
                            // Noise 0.8, decayFactor 0.05 and an offset of 10 give 0.8 × e^−0.5 ≈
                            // 0.49; a larger decayFactor thins stars far from the path.
                            var generationProbability = noiseValue * Math.Exp(-decayFactor * Math.Abs(offsetAmount));
                            
                            // 尾部随机散射衰减：尾部出现轻微环绕星星脱离痕迹
                            if (totalLength - sampleDistance < tailStartDistance)
                            {
                                // 计算尾部衰减因子（0.0~1.0）
                                var tailDecayFactor = 1.0 - ((totalLength - sampleDistance) / tailStartDistance);
                                // 应用指数衰减
                                generationProbability *= Math.Exp(-tailDecay * tailDecayFactor);
                            }
                            
                            // 首部密度控制：按距离比例的平方渐变
                            if (sampleDistance < headEndDistance)
                            {
                                var headRatioValue = sampleDistance / headEndDistance;
                                // At half the head distance the factor is 0.5² = 0.25, and at
                                // distance 0 it is 0, so the very start stays empty.
                                generationProbability *= Math.Pow(headRatioValue, 2);
                            }
                            
                            // 随机判断是否生成星星
                            if (random.NextDouble() < generationProbability)
                            {
                                // 避免与已有星星重叠过近
                                if (!spatialHash.IsTooClose(starCenter, starRadius))
                                {
                                    // 记录新星星位置和半径
                                    spatialHash.Add(starCenter, starRadius);
                                    
                                    // 创建星星对象
                                    var starCircle = new Circle(starCenter, Vector3d.ZAxis, starRadius);
                                    
                                    // The star was recorded in the hash before this, so later
                                    // candidates, including those on later curves, are tested
                                    // against it.
                                    var starId = tr.CurrentSpace.AddEntity(starCircle);
                                    starObjectIds.Add(starId);
                                }
                            }
                        }
                    }
                }
            }
            // An empty list means no candidate passed both the probability and spacing tests.
            return starObjectIds;
        }
        
        /// <summary>
        /// 数值限制函数，用于确保采样点位在曲线有效范围内
        /// </summary>
        /// <param name="value">需要限制的数值</param>
        /// <param name="min">数值下限</param>
        /// <param name="max">数值上限</param>
        /// <returns>限制在[min, max]范围内的数值</returns>
        private static double Clamp(double value, double min, double max)
        {
            // Values below min return min, above max return max, else unchanged; 45 with bounds 0
            // and 40 gives 40.
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }
    }
}
