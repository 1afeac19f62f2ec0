/*
 * Turns each eye-position sample into normalized left and right eye points and fills short gaps by
 * extrapolation. ReceiveGazeData first stores the sample's points in the position properties,
 * using null for an eye the sample lacks. It then appends those values to per-eye histories of the
 * last ten samples and replaces the properties with ExtrapolatePosition's result. A present point
 * passes straight through; a missing one is projected from the two newest valid points in its
 * history, and becomes null once fewer than two remain. Distance averages a small history queue
 * seeded with one value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Tobii.EyeX.Common.Extensions;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.TrayEdi
{
	public class EdiEyesPositioningParametersCalculator : IEdiEyesPositioningParametersCalculator
	{
		private const int DefEyeSize = 20;
		private const int SmallEyeSize = 7;
		private const int BigEyeSize = 30;
		private const int TobiiRexFrequency = 30;
        private const int MaxCountOfExtrapolatedGazeDataPosition = 10;

        /// <summary>
        /// Seeded with 0.5 in the constructor, so Average in Distance never works on an empty
        /// queue.
        /// </summary>
        private readonly Queue<double> _distanceHistory;

		private static readonly Color VeryDarkGray = Color.FromRgb(50, 50, 50);

		private const double MinDistance = 0.0;
		private const double CloseMinDistance = 0.2;
		private const double CloseMaxDistance = 0.8;
		private const double MaxDistance = 1.0;

		private const int BufferSize = 3;

	    /// <summary>
	    /// Per-eye histories that hold null for samples where that eye was missing, so the gap
	    /// between valid points can be measured by index. Each is capped at ten entries, with the
	    /// oldest removed first.
	    /// </summary>
	    private readonly List<Point?> _latestLeftEyePoints;
	    private readonly List<Point?> _latestRightEyePoints;

	    public EdiEyesPositioningParametersCalculator()
	    {
	        _distanceHistory = new Queue<double>(BufferSize);
	        _distanceHistory.Enqueue(0.5);
            _latestLeftEyePoints = new List<Point?>();
            _latestRightEyePoints = new List<Point?>();

	    }

		public int EyeSize { get; private set; }

		public Point? LeftEyePosition { get; private set; }

	    public Point? RightEyePosition { get; private set; }

        public void ReceiveGazeData(EyePositionData eyePos)
        {
            // Order matters: SyncEyesPositioningParameters reads the properties that
            // ComputeEyesPosition just wrote as its raw input and then overwrites them. Afterwards
            // they may hold an extrapolated point for an eye this sample did not report.
            ComputeEyesPosition(eyePos);
            SyncEyesPositioningParameters();
        }

	    public double Distance
	    {
            get { return _distanceHistory.Average(); }
	    }

	    private void ComputeEyesPosition(EyePositionData eyePos)
	    {
	        // Both eyes' normalized coordinates are copied up front; the Has flags below decide
	        // which are kept and which eye becomes null.
	        var normalizedLeftEye = new Point(eyePos.LeftEyeNormalized.X, eyePos.LeftEyeNormalized.Y);
	        var normalizedRightEye = new Point(eyePos.RightEyeNormalized.X, eyePos.RightEyeNormalized.Y);
	        
            if (eyePos.HasLeftEyePosition && eyePos.HasRightEyePosition)
	        {
	            LeftEyePosition = normalizedLeftEye;
	            RightEyePosition = normalizedRightEye;
	        }
            else if (eyePos.HasLeftEyePosition)
	        {
	            LeftEyePosition = normalizedLeftEye;
	            RightEyePosition = null;
	        }
            else if (eyePos.HasRightEyePosition)
	        {
	            LeftEyePosition = null;
	            RightEyePosition = normalizedRightEye;
	        }
            else
	        {
	            LeftEyePosition = null;
	            RightEyePosition = null;
	        }
	    }

        private void SyncEyesPositioningParameters()
	    {
	        var rawLeftEyePosition = LeftEyePosition;
	        var rawRightEyePosition = RightEyePosition;

            _latestLeftEyePoints.Add(rawLeftEyePosition);
	        // Each list grows by exactly one per sample, so removing index 0 once keeps it at ten
	        // entries.
	        if (_latestLeftEyePoints.Count > MaxCountOfExtrapolatedGazeDataPosition)
	        {
	            _latestLeftEyePoints.RemoveAt(0);
	        }

	        _latestRightEyePoints.Add(rawRightEyePosition);
	        if (_latestRightEyePoints.Count > MaxCountOfExtrapolatedGazeDataPosition)
	        {
	            _latestRightEyePoints.RemoveAt(0);
	        }

	        LeftEyePosition = ExtrapolatePosition(_latestLeftEyePoints);
            RightEyePosition = ExtrapolatePosition(_latestRightEyePoints);
	    }

	    private static Point? ExtrapolatePosition(List<Point?> latestPoints)
	    {
            //naive approach by taking linear combination of latest two valid points
	        if (latestPoints.Count == 0)
	        {
	            return null;
	        }
            var latestGazeDataPosition = latestPoints.Last();
	        if (latestGazeDataPosition != null)
	        {
	            return latestPoints.Last();
	        }

            var validGazeDataPoints = latestPoints.Where(p => p != null).Select(p => (Point)p).ToList();
	        // With fewer than two valid points in the last ten samples there is no direction to
	        // follow, so the eye is reported missing.
	        if (validGazeDataPoints.Count <= 1)
	        {
	            return null;
	        }
            // Example with history [(0.2,0.5), null, (0.3,0.5), null, null]: p1 is (0.3,0.5) at i
            // = 2 and p2 is (0.2,0.5) at j = 0. Then a = 5 - 1 - 2 = 2 samples since p1 and k = 2
            // samples between the two points, so X = 0.3 + 0.1 * 2 / 2 = 0.4 and Y stays 0.5.
            Point p1 = validGazeDataPoints.Last();
            Point p2 = validGazeDataPoints.ElementAt(validGazeDataPoints.Count - 2);
            int i = latestPoints.FindLastIndex(p => p != null && p.Value.X.Equals(p1.X)&& p.Value.Y.Equals(p1.Y));
            // Searched back from just before i, so identical coordinates seen earlier are not taken.
            int j = latestPoints.FindLastIndex(i - 1, p => p != null && p.Value.X.Equals(p2.X) && p.Value.Y.Equals(p2.Y));
	        // a counts the samples after p1 and k the step from p2 to p1. k is at least 1 because
	        // j is searched strictly before i, so the division is by a positive count.
	        int a = latestPoints.Count - 1 - i;
	        int k = i - j;
	        return new Point
	               {
	                   X = p1.X + (p1.X - p2.X) * a/k,
	                   Y = p1.Y + (p1.Y - p2.Y) * a/k
	               };
	    }
	}
}
