/*
 * Draws the tray icon as a live picture of where the tracker sees the user's eyes, and redraws it
 * whenever the eye-position state changes. Normalised eye positions are mirrored horizontally and
 * scaled to icon pixels into an EyePair, whose all-zero default means no eyes. Each distinct pair
 * is rendered once and kept in an icon cache, while the no-eyes case uses a stock icon from the
 * repository. StartUpdating sets an initial icon and subscribes, StopUpdating unsubscribes and
 * briefly waits for a running handler, and Halt also disposes the wait handle and the cache.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Tobii.EyeX.Common.Mathematics;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Interaction.Tray.TrayIcon;
using Tobii.EyeX.Interaction.Tray.Vouchers;
using Tobii.Interaction.Model;
using Timer = System.Timers.Timer;
using Rectangle = System.Drawing.Rectangle;

namespace Tobii.EyeX.Interaction.Tray.TrayEdi
{
    public class EdiUpdater : IEdiUpdater
    {
        /// <summary>
        /// Margin in pixels kept between a drawn eye and every icon edge.
        /// </summary>
        private const int MaxEyeSunkCutoff = 2;

        /// <summary>
        /// Starts signalled; the change handler resets it while working and sets it when done, so
        /// StopUpdating and Halt can wait up to 100 ms for an update in flight.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(true);
        private readonly ITrayIcon _trayIcon;
        private readonly ITrayIconRepository _trayIconRepository;
        private readonly IEdiEyePositionStateObserver _ediEyePositionStateObserver;
        private readonly int _iconSize;
        private readonly Image _eyeBitmap;
        private readonly int _eyeRadius;
        private readonly object _lock = new object();
        private readonly int _eyeDistance;
        /// <summary>
        /// Last pair applied by the change handler; compared against to skip redraws, and used by
        /// TryGetEyePairFromImage.
        /// </summary>
        private EyePair _lastSetEyePair;
        private readonly EdiIconCache _iconCache;
        private readonly IVoucherManager _voucherManager;
        /// <summary>
        /// Badge setting from the last StartUpdating call, reused by the change handler for each
        /// redraw.
        /// </summary>
        private bool _addBadge;

        public EdiUpdater(IEdiEyePositionStateObserver ediEyePositionStateObserver, ITrayIcon trayIcon, ITrayIconRepository trayIconRepository, IVoucherManager voucherManager)
        {
            _iconCache = new EdiIconCache();
            _ediEyePositionStateObserver = ediEyePositionStateObserver;
            _trayIcon = trayIcon;
            _trayIconRepository = trayIconRepository;
            _eyeBitmap = Properties.Resources.eye_32;
            _eyeRadius = _eyeBitmap.Width / 2;
            // Icon geometry derives from the eye bitmap: for a 32-pixel-wide bitmap the icon is
            // 128 pixels square, the eye radius 16 and the eye spacing (int)(128 × 0.35) = 44.
            _iconSize = _eyeBitmap.Width * 4;
            _eyeDistance = (int)(_iconSize * .35);
            _voucherManager = voucherManager;
        }

        public void StartUpdating(bool addBadge)
        {
            _addBadge = addBadge;

            // Unsubscribing first keeps repeated StartUpdating calls from attaching the handler
            // twice.
            _ediEyePositionStateObserver.Changed -= EdiEyePositionStateObserverOnChanged;


            var eyePositions = _ediEyePositionStateObserver.GetValueOrDefault();

            if (eyePositions != null)
            {
                var eyePair = GenerateEyePair(eyePositions);
                _trayIcon.Icon = GetIconFor(eyePair, addBadge);
            }
            else
            {
                // A default EyePair has every coordinate zero, so GetIconFor returns the no-gaze
                // icon.
                _trayIcon.Icon = GetIconFor(new EyePair(), addBadge);
            }

            _ediEyePositionStateObserver.Changed += EdiEyePositionStateObserverOnChanged;
        }

        /// <summary>
        /// Returns true only when the icon's cached eye-pair hash equals the hash of the last pair
        /// the change handler applied, and then reports which eyes that pair holds. An unknown icon
        /// or a newer pair gives false, with both outputs false.
        /// </summary>
        public bool TryGetEyePairFromImage(Icon imageIcon, out bool hasRightEye, out bool hasleftEye)
        {
            hasRightEye = false;
            hasleftEye = false;
            int eyeHashCode;

            if (!_iconCache.TryGetEyePairHashCode(imageIcon, out eyeHashCode))
            {
                return false;
            }
            
            if (_lastSetEyePair.GetHashCode() != eyeHashCode)
            {
                return false;
            }

            hasRightEye = HasRightEyePosition(_lastSetEyePair);
            hasleftEye = HasLeftEyePosition(_lastSetEyePair);

            return true;
        }

        /// <summary>
        /// X is mirrored as 1 − x so the icon acts like a mirror, then both axes are scaled and
        /// truncated to whole pixels; with a 128-pixel icon a left vector of (0.25, 0.5) becomes
        /// (96, 64). Values that truncate to 0, such as an x of 1.0 or a y below 1/128, later read
        /// as a missing eye.
        /// </summary>
        private EyePair GenerateEyePair(PropertyBag propertyBag)
        {
            var leftVector = propertyBag.GetPropertyValue<Vector2>("Left");
            var rightVector = propertyBag.GetPropertyValue<Vector2>("Right");

            return new EyePair(
                (short)((1 - leftVector.X) * _iconSize),
                (short)(leftVector.Y * _iconSize),
                (short)((1 - rightVector.X) * _iconSize),
                (short)(rightVector.Y * _iconSize));
        }

        private void EdiEyePositionStateObserverOnChanged(object sender, Tobii.Interaction.EngineStateValue<PropertyBag> engineStateValue)
        {
            lock (_lock)
            {
                try
                {
                    // Marks an update in progress for StopUpdating and Halt; the finally block
                    // signals again on every exit path, including the early return.
                    _autoResetEvent.Reset();

                    // Invalid or empty state leaves the current icon unchanged.
                    if (!engineStateValue.IsValid || engineStateValue.Value == null)
                    {
                        return;
                    }

                    var eyePair = GenerateEyePair(engineStateValue.Value);

                    // avoid multiple sets in a row
                    if (_lastSetEyePair != eyePair)
                    {
                        var icon = GetIconFor(eyePair, _addBadge);

                        // never, ever set _trayIcon.Icon if it already has that icon
                        if (!ReferenceEquals(_trayIcon.Icon, icon))
                        {
                            _trayIcon.Icon = icon;
                        }

                        _lastSetEyePair = eyePair;
                    }
                }
                finally
                {
                    _autoResetEvent.Set();
                }
            }
        }

        public void StopUpdating()
        {
            //Deregister for updates
            _ediEyePositionStateObserver.Changed -= EdiEyePositionStateObserverOnChanged;
            // The wait is bounded at 100 ms, so a handler still running past that is not waited
            // for.
            _autoResetEvent.WaitOne(100);
        }

        public void Halt()
        {
            //Deregister for updates
            _ediEyePositionStateObserver.Changed -= EdiEyePositionStateObserverOnChanged;
            _autoResetEvent.WaitOne(100);
            // After this the updater must not be started again, because the change handler would
            // call Reset on the disposed event.
            _autoResetEvent.Dispose();
            _iconCache.Dispose();
        }

        /// <summary>
        /// Call this method to generate a new Icon.
        /// </summary>
        /// <param name="eyePair">Eye positions scaled to the icon size</param>
        /// <param name="addBadge">Should we add the warning badge?</param>
        /// <returns>Icon showing the given eye positions</returns>
        private Icon GetIconFor(EyePair eyePair, bool addBadge)
        {
            Icon cachedIcon;
            if (_iconCache.TryGetValue(eyePair, out cachedIcon))
            {
                return cachedIcon;
            }

            // No-gaze icons come from the repository and are not added to the cache.
            if (!HasLeftEyePosition(eyePair) && !HasRightEyePosition(eyePair))
            {
                return _trayIconRepository.GetIconFor(TrayIconImage.NoGaze, addBadge);
            }

            var bitmap = new Bitmap(_iconSize, _iconSize);

            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

                // Both limits convert an eye centre to the top-left corner of the eye bitmap by
                // subtracting the radius.
                Func<int, int> leftEyePosLimit = x => x - _eyeRadius;

                Func<int, int> rightEyePosLimit = x => x - _eyeRadius;

                if (HasLeftEyePosition(eyePair))
                {

                    var lefty = eyePair.LeftY - _eyeRadius;

                    // When both eyes are present only the left eye's height is used; it is clamped
                    // so the bitmap stays inside the margin at top and bottom.
                    lefty = Math.Max(lefty, MaxEyeSunkCutoff);
                    lefty = Math.Min(lefty, _iconSize - MaxEyeSunkCutoff - (2 * _eyeRadius));

                    if (HasRightEyePosition(eyePair))
                    {
                        //No gap
                        var middleX = (eyePair.RightX + eyePair.LeftX) / 2;
                        // Both eyes are drawn a fixed spacing apart, centred on the midpoint of
                        // the two tracked x values, whatever their actual separation. With a
                        // 128-pixel icon and left and right x of 96 and 32, the midpoint 64 gives
                        // 64 − 22 − 16 = 26.
                        var leftX = leftEyePosLimit(middleX - (_eyeDistance / 2));

                        leftX = Math.Max(leftX, MaxEyeSunkCutoff);
                        // The upper bound also leaves room for the second eye at spacing plus one.
                        // In the 128-pixel example it is 128 − 2 − 32 − 44 − 1 = 49, which puts
                        // the second eye at 94 with its right edge at 126, exactly at the margin.
                        leftX = Math.Min(leftX, _iconSize - MaxEyeSunkCutoff - (2 * _eyeRadius) - _eyeDistance - 1);

                        graphics.DrawImage(_eyeBitmap, new Rectangle(leftX, lefty, _eyeBitmap.Width, _eyeBitmap.Height));
                        graphics.DrawImage(_eyeBitmap, new Rectangle(leftX + _eyeDistance + 1, lefty, _eyeBitmap.Width, _eyeBitmap.Height));
                    }
                    else
                    {
                        //Left eye only
                        var leftX = leftEyePosLimit(eyePair.LeftX);

                        leftX = Math.Max(leftX, MaxEyeSunkCutoff);
                        leftX = Math.Min(leftX, _iconSize - MaxEyeSunkCutoff - (2 * _eyeRadius));

                        graphics.DrawImage(_eyeBitmap, new Rectangle(leftX, lefty, _eyeBitmap.Width, _eyeBitmap.Height));
                    }
                }
                else if (HasRightEyePosition(eyePair)) // Right eye only
                {
                    var rightX = rightEyePosLimit(eyePair.RightX);

                    rightX = Math.Max(rightX, MaxEyeSunkCutoff);
                    rightX = Math.Min(rightX, _iconSize - MaxEyeSunkCutoff - (2 * _eyeRadius));

                    var righty = eyePair.RightY - _eyeRadius;
                    righty = Math.Max(righty, MaxEyeSunkCutoff);
                    righty = Math.Min(righty, _iconSize - MaxEyeSunkCutoff - (2 * _eyeRadius));

                    graphics.DrawImage(_eyeBitmap, new Rectangle(rightX, righty, _eyeBitmap.Width, _eyeBitmap.Height));
                }

                // The badge is painted last so it sits on top of the eyes.
                if (addBadge)
                {
                    graphics.FillEllipse(TrayIconUtils.BrushForBadge, TrayIconUtils.GetRectangleForBadge(bitmap.Width));
                }
            }

            // The icon wraps a native handle made from the bitmap and is cached for reuse by later
            // identical pairs.
            Icon iconFromBitmap = Icon.FromHandle(bitmap.GetHicon());

            _iconCache.Add(eyePair, iconFromBitmap);

            return iconFromBitmap;
        }

        private bool HasRightEyePosition(EyePair eyePair)
        {
            // A zero in either coordinate means the eye is absent, so the all-zero default pair
            // counts as no eyes.
            return eyePair.RightX != 0 && eyePair.RightY != 0;
        }

        private bool HasLeftEyePosition(EyePair eyePair)
        {
            return eyePair.LeftX != 0 && eyePair.LeftY != 0;
        }

        public void ClearCache()
        {
            _iconCache.Dispose();
        }
    }

    /// <summary>
    /// Eye positions in icon pixels with value equality, used as the icon cache key and to skip
    /// redundant redraws; the default value, all zeros, stands for no eyes detected.
    /// </summary>
    struct EyePair : IEquatable<EyePair>
    {
        public readonly short LeftX;
        public readonly short LeftY;
        public readonly short RightX;
        public readonly short RightY;

        public EyePair(short leftX, short leftY, short rightX, short rightY)
        {
            LeftX = leftX;
            LeftY = leftY;
            RightX = rightX;
            RightY = rightY;
        }

        public bool Equals(EyePair other)
        {
            return LeftX == other.LeftX && LeftY == other.LeftY && RightX == other.RightX && RightY == other.RightY;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is EyePair && Equals((EyePair)obj);
        }

        public override int GetHashCode()
        {
            // Multiply-and-add hashing over all four coordinates; unchecked lets the intermediate
            // products wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = 17;
                hashCode = hashCode * 23 + LeftX.GetHashCode();
                hashCode = hashCode * 23 + LeftY.GetHashCode();
                hashCode = hashCode * 23 + RightX.GetHashCode();
                hashCode = hashCode * 23 + RightY.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(EyePair left, EyePair right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(EyePair left, EyePair right)
        {
            return !left.Equals(right);
        }
    }
}
