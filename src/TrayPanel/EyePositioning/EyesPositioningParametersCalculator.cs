/*
 * Turns each eye-position sample into the state of an on-screen eye-positioning indicator:
 * mirrored 2D eye points, an eye size driven by a smoothed distance, and static helpers that map
 * distance to a grey shade and nearness to an edge to a darkening amount. ReceiveGazeData runs
 * ComputeEyesPosition, then ComputeEyeSize, which pushes the distance into a three-sample history,
 * then SyncEyesPositioningParameters. That last step appends both points to ten-entry histories
 * and replaces a missing eye with an extrapolated one. Results depend on earlier samples until
 * Reset restores the seeded distance history and empties the point lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Tobii.EyeX.Common.Mathematics;
using Point = System.Windows.Point;
using EyePositionData = Tobii.Interaction.EyePositionData;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel.EyePositioning
{
    public class EyesPositioningParametersCalculator : IEyesPositioningParametersCalculator
    {
        private const int DefEyeSize = 20;
        private const int SmallEyeSize = 7;
        private const int BigEyeSize = 30;
        private const int TobiiRexFrequency = 30;
        /// <summary>
        /// Length of each per-eye point history used for extrapolation.
        /// </summary>
        private const int MaxCountOfExtrapolatedGazeDataPosition = 10;
        private const double MinDistance = 0.0;
        private const double CloseMinDistance = 0.2;
        private const double CloseMaxDistance = 0.8;
        private const double MaxDistance = 1.0;
        /// <summary>
        /// Number of distance samples averaged into Distance.
        /// </summary>
        private const int BufferSize = 3;
        private static readonly Color VeryDarkGray = Color.FromRgb(50, 50, 50);

        public int EyeSize { get; private set; }

        public Point? LeftEyePosition { get; private set; }
        public Point? RightEyePosition { get; private set; }

        /// <summary>
        /// Seeded with 0.5 in the constructor and in Reset, so Average never runs on an empty
        /// queue, which would throw.
        /// </summary>
        private readonly Queue<double> _distanceHistory;

        private readonly List<Point?> _latestLeftEyePoints;
        private readonly List<Point?> _latestRightEyePoints;

        public EyesPositioningParametersCalculator()
        {
            _distanceHistory = new Queue<double>(BufferSize);
            _distanceHistory.Enqueue(0.5);

            _latestLeftEyePoints = new List<Point?>();
            _latestRightEyePoints = new List<Point?>();
        }

        public void ReceiveGazeData(EyePositionData eyePos)
        {
            ComputeEyesPosition(eyePos);
            ComputeEyeSize(eyePos);

            // Must follow ComputeEyesPosition: it reads the freshly set raw positions and then
            // overwrites them with the extrapolated ones.
            SyncEyesPositioningParameters();
        }

        public void Reset()
        {
            _distanceHistory.Clear();
            _distanceHistory.Enqueue(0.5);

            _latestLeftEyePoints.Clear();
            _latestRightEyePoints.Clear();
        }

        public double Distance
        {
            // Example from the 0.5 seed: samples 0.4 and 0.6 give [0.5, 0.4, 0.6] and an average
            // of 0.5; a further 0.7 pushes the count to 4, drops 0.5, and gives about 0.567.
            get { return _distanceHistory.Average(); }
        }

        /// <summary>
        /// Maps a normalized distance to grey: white inside 0.2 to 0.8, dark grey (50) at or beyond
        /// 0 and 1, and a linear ramp in between.
        /// </summary>
        public static Color EyeSizeToEyeColor(double normalizedDistance)
        {
            if (normalizedDistance >= CloseMinDistance && normalizedDistance <= CloseMaxDistance)
            {
                return Colors.White;
            }

            if (normalizedDistance <= MinDistance || normalizedDistance >= MaxDistance)
            {
                return VeryDarkGray;
            }

            if (normalizedDistance > MinDistance && normalizedDistance < CloseMinDistance)
            {
                // Linear interpolation of the color between: 50;50;50 - 255;255;255
                var colorShade = (byte)(50.0 + (normalizedDistance/CloseMinDistance*205.0));
                // Example: 0.1 gives 50 + 0.5 * 205 = 152.5, truncated to 152.
                return Color.FromRgb(colorShade, colorShade, colorShade);
            }

            if (normalizedDistance > CloseMaxDistance && normalizedDistance < MaxDistance)
            {
                // Linear interpolation of the color between: 50;50;50 - 255;255;255
                var colorShade = (byte)(50.0 + ((MaxDistance - normalizedDistance)/CloseMinDistance*205.0));
                // The upper gap, 1.0 - 0.8, equals CloseMinDistance, so 0.9 also gives 50 + 0.5 *
                // 205 and truncates to 152.
                return Color.FromRgb(colorShade, colorShade, colorShade);
            }

            // Only NaN gets here, since it fails every comparison above.
            throw new ArgumentException($"This should never happen. Value of distance: {normalizedDistance}", nameof(normalizedDistance));
        }

        private void ComputeEyeSize(EyePositionData eyePos)
        {
            double distance;

            // When there is no usable distance, EyeSize keeps its previous value.
            if (!TryComputeDistance(eyePos, out distance))
            {
                return;
            }

            if (distance <= MinDistance)
            {
                EyeSize = BigEyeSize;
                return;
            }

            if (distance > MinDistance && distance < CloseMinDistance)
            {
                // Example: a distance of 0.1 gives 30 - 10 * 0.5 = 25.
                var interpolatedEyeSize = BigEyeSize - (BigEyeSize - DefEyeSize) * (distance / CloseMinDistance);
                EyeSize = (int)interpolatedEyeSize;
                return;
            }
            if (distance >= CloseMinDistance && distance <= CloseMaxDistance)
            {
                EyeSize = DefEyeSize;
                return;
            }
            if (distance > CloseMaxDistance && distance < MaxDistance)
            {
                // Example: 0.9 gives 20 - 13 * 0.5 = 13.5, and the cast truncates it to 13.
                var interpolatedEyeSize = DefEyeSize - (DefEyeSize - SmallEyeSize)*((distance - CloseMaxDistance)/(MaxDistance - CloseMaxDistance));
                EyeSize = (int)interpolatedEyeSize;
                return;
            }
            if (distance >= MaxDistance)
            {
                EyeSize = SmallEyeSize;
            }
        }

        private bool TryComputeDistance(EyePositionData eyePos, out double distance)
        {
            double currentDistance;
            // Both a null sample and a sample with no eyes yield 0, which is rejected below.
            if (eyePos == null)
            {
                currentDistance = 0;
            }
            else if (eyePos.HasLeftEyePosition && eyePos.HasRightEyePosition)
            {
                currentDistance = (eyePos.LeftEyeNormalized.Z + eyePos.RightEyeNormalized.Z)/2.0;
            }
            else if (eyePos.HasLeftEyePosition)
            {
                currentDistance = eyePos.LeftEyeNormalized.Z;
            }
            else if (eyePos.HasRightEyePosition)
            {
                currentDistance = eyePos.RightEyeNormalized.Z;
            }
            else
            {
                currentDistance = 0;
            }

            // A zero or negative sample leaves the history unchanged and returns false; otherwise
            // the smoothed average is returned, not the raw sample.
            if (currentDistance > 0.000001f)
            {
                _distanceHistory.Enqueue(currentDistance);
                while (_distanceHistory.Count > BufferSize)
                {
                    _distanceHistory.Dequeue();
                }
                distance = Distance;
                return true;
            }
            distance = 0;
            return false;
        }

        private void ComputeEyesPosition(EyePositionData eyePos)
        {
            // Coordinates are read even for an eye whose flag says it is absent; the flags decide
            // later which results are kept.
            var leftEyeNormalized = new Vector3(eyePos.LeftEyeNormalized.X, eyePos.LeftEyeNormalized.Y, eyePos.LeftEyeNormalized.Z);
            var rightEyeNormalized = new Vector3(eyePos.RightEyeNormalized.X, eyePos.RightEyeNormalized.Y, eyePos.RightEyeNormalized.Z);

            //mirror positions
            leftEyeNormalized.X = 1 - leftEyeNormalized.X;
            rightEyeNormalized.X = 1 - rightEyeNormalized.X;

            // The sides are swapped as well as X being mirrored (0.3 becomes 0.7), so the
            // indicator behaves like a mirror: the displayed left point comes from the right eye.
            var left = new Point(rightEyeNormalized.X, rightEyeNormalized.Y);
            var right = new Point(leftEyeNormalized.X, leftEyeNormalized.Y);

            if (eyePos.HasLeftEyePosition && eyePos.HasRightEyePosition)
            {
                LeftEyePosition = left;
                RightEyePosition = right;
            }
            else if (eyePos.HasLeftEyePosition)
            {
                // With only the left eye tracked, the mirrored point lands in RightEyePosition.
                LeftEyePosition = null;
                RightEyePosition = right;
            }
            else if (eyePos.HasRightEyePosition)
            {
                LeftEyePosition = left;
                RightEyePosition = null;
            }
            else
            {
                LeftEyePosition = null;
                RightEyePosition = null;
            }
        }

        private void SyncEyesPositioningParameters()
        {
            // Null entries are stored too, so runs of missing samples count as steps in the
            // extrapolation; once past ten entries, the oldest is dropped.
            _latestLeftEyePoints.Add(LeftEyePosition);
            if (_latestLeftEyePoints.Count > MaxCountOfExtrapolatedGazeDataPosition)
            {
                _latestLeftEyePoints.RemoveAt(0);
            }

            _latestRightEyePoints.Add(RightEyePosition);
            if (_latestRightEyePoints.Count > MaxCountOfExtrapolatedGazeDataPosition)
            {
                _latestRightEyePoints.RemoveAt(0);
            }
            LeftEyePosition = ExtrapolatePosition(_latestLeftEyePoints);
            RightEyePosition = ExtrapolatePosition(_latestRightEyePoints);
        }

        private static Point? ExtrapolatePosition(List<Point?> latestPoints)
        {
            // On an empty list this is null, which is also what the first check returns.
            var lastOrDefaultPoint = latestPoints.LastOrDefault();

            if (latestPoints.Count == 0)
            {
                return lastOrDefaultPoint;
            }

            // If the newest sample is present, it is returned unchanged.
            if (lastOrDefaultPoint != null)
            {
                return latestPoints.LastOrDefault();
            }

            var latestUsablePoints = latestPoints.Where(p => p.HasValue).Select(p => p.Value).ToList();

            // Here the newest entry is null, so fewer than two known points yields null.
            if (latestUsablePoints.Count <= 1)
            {
                return lastOrDefaultPoint;
            }

            var actualPosition = latestUsablePoints.Last();
            var prevPosition = latestUsablePoints.ElementAt(latestUsablePoints.Count - 2);

            // Both points are located by matching their coordinates.
            var actualPositionIndex = latestPoints.FindLastIndex(p => p != null && p.Value.X.Equals(actualPosition.X) && p.Value.Y.Equals(actualPosition.Y));
            // Searched back from just before the actual position, so identical coordinates seen
            // earlier are not taken.
            var prevPositionIndex = latestPoints.FindLastIndex(actualPositionIndex - 1, p => p != null && p.Value.X.Equals(prevPosition.X) && p.Value.Y.Equals(prevPosition.Y));

            // Example: ten entries with known X values 0.4 at index 6 and 0.5 at index 8, and null
            // at index 9. That gives actualIndex 1 and indexInRow 2, so X = 0.5 + 0.1 * 1 / 2 =
            // 0.55.
            var actualIndex = latestPoints.Count - 1 - actualPositionIndex;
            var indexInRow = actualPositionIndex - prevPositionIndex;

            return new Point
            {
                X = actualPosition.X + ((actualPosition.X - prevPosition.X) * actualIndex) / indexInRow,
                Y = actualPosition.Y + ((actualPosition.Y - prevPosition.Y) * actualIndex) / indexInRow,
            };
        }

        /// <summary>
        /// X is first rescaled from [0.1, 0.9] to [0, 1], while Y is used as is. Darkening is 0 at
        /// 0.2 or more from the nearest edge and rises linearly to 255 at the edge. Example: X 0.5
        /// and Y 0.05 give (0.15 / 0.2) * 255 = 191.25.
        /// </summary>
        public static double GetColorDarken(Point? eyePosition)
        {
            const double minDistance = 0.2;
            const double maxDarken = 255;

            double distanceFromEdge;

            if (eyePosition != null)
            {
                var value = eyePosition.Value.X;
                if (value < 0.1)
                {
                    value = 0;
                }
                else if (value > 0.9)
                {
                    value = 1;
                }
                else
                {
                    value = (value - 0.1)/(0.9 - 0.1);
                }

                distanceFromEdge = Math.Min(Math.Min(value, 1 - value), Math.Min(eyePosition.Value.Y, 1 - eyePosition.Value.Y));
            }
            else
            {
                // A missing eye gets MaxValue, which gives a darkening of 0.
                distanceFromEdge = double.MaxValue;
            }

            double darken;
            if (distanceFromEdge <= 0)
            {
                darken = maxDarken;
            }
            else
            {
                darken = distanceFromEdge < minDistance ? (minDistance - distanceFromEdge)/minDistance*maxDarken : 0;
            }
            return darken;
        }
    }
}
