/*
 * Keeps bindable state for two on-screen eye markers: their size, position, color, tilt angle and
 * visibility. Resume calls CheckConstraints to pick a data source. For a Lite device it subscribes
 * to raw presence events and feeds a fixed sample whenever the user is present; for any other
 * device it opens an eye position stream. Each sample is moved to the UI thread and passed to the
 * positioning calculator under _lockObject, then RefreshPosition copies the calculator's results
 * into the properties. Pause hides the markers and stops whichever source Resume chose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Tray.TrayPanel.EyePositioning;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Interaction.UI.Common.Utils;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public class EdiViewModel : Screen
    {
        /// <summary>
        /// Sent to the context when presence streaming changes: StartLITEPresenceStream sends the
        /// deactivate path and StopLITEPresenceStream sends the activate path.
        /// </summary>
        private const string ActivatePowerSaveStatePath   = "signal.mode.activatePowerSave";
        private const string DeactivatePowerSaveStatePath = "signal.mode.deactivatePowerSave";

        private readonly IStreamProvider                   _streamProvider;
        private readonly IEyesPositioningParametersCalculator _ediEyesPositioningParametersCalculator;
        private readonly ITrackingDeviceTypeProvider       _deviceInformation;
        private readonly IContext                          _context;
        private readonly IPresenceAggregator               _presenceAggregator;

        /// <summary>
        /// Set only by CheckConstraints; Pause and Resume read it to choose between the presence
        /// subscription and the eye position stream.
        /// </summary>
        private bool                _isLiteConnected;
        /// <summary>
        /// Non-null only while a non-Lite device is in use; CheckConstraints creates it once and
        /// drops it when a Lite device is found.
        /// </summary>
        private EyePositionStream   _eyePositionStream;
        private Visibility          _leftEyeVisibility;
        private Visibility          _rightEyeVisibility;
        private Point?              _leftEyePosition;
        private Point?              _rightEyePosition;
        private int                 _eyeAngle;
        private Color               _leftEyeColor;
        private Color               _rightEyeColor;
        private int                 _eyeSize;
        private Thickness           _leftEyeMargin;
        private Thickness           _rightEyeMargin;
        /// <summary>
        /// Guarded by _presenceManagerLock so that repeated starts add OnPresenceChanged only once;
        /// a second subscription would make every presence change run the handler twice.
        /// </summary>
        private bool                _subscribedToPresence;

        /// <summary>
        /// Window length of the per-eye moving average of darken values; after the 13th sample the
        /// oldest is dropped, so the average always covers at most the 12 newest.
        /// </summary>
        private const int           MaxNumberOfInterpolatedDarkenValues = 12;
        /// <summary>
        /// One history per eye, changed only by UpdateColorForEye under _lockObject and cleared by
        /// CheckConstraints, so values from an earlier session do not carry into the next.
        /// </summary>
        private readonly List<double> _latestLeftEyeDarken  = new List<double>();
        private readonly List<double> _latestRightEyeDarken = new List<double>();

        /// <summary>
        /// _lockObject keeps CheckConstraints' reset from running during a calculator update;
        /// _presenceManagerLock orders the start and stop tasks, which run on pool threads.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly object _presenceManagerLock = new object();

        #region Design-time

        /// <summary>
        /// Sets fixed sample values so the view has something to render at design time; no services
        /// are assigned here.
        /// </summary>
        public EdiViewModel()
        {
            DesignTimeHelper.ExecuteIfDesignTimeAndThrowIfNot(() =>
            {
                _eyeSize            = 20;
                _leftEyeVisibility  = Visibility.Visible;
                _leftEyeColor       = Colors.White;
                _leftEyePosition    = new Point(0.5, 0.4);
                _rightEyeVisibility = Visibility.Visible;
                _rightEyeColor      = Colors.White;
                _rightEyePosition   = new Point(0.4, 0.4);
                _leftEyeMargin      = new Thickness(25, -25, 0, 0);
                _rightEyeMargin     = new Thickness(-25, -25, 0, 0);
            });
        }

        #endregion

        /// <summary>
        /// Only stores the dependencies; no stream or presence subscription starts until Resume is
        /// called.
        /// </summary>
        public EdiViewModel(
            IStreamProvider                     streamProvider,
            IEyesPositioningParametersCalculator ediEyesPositioningParametersCalculator,
            ITrackingDeviceTypeProvider         deviceInformation,
            IContext                            context,
            IPresenceAggregator                 presenceAggregator)
        {
            this.LogDebug("EDI view model constructor launched.");

            _streamProvider                    = streamProvider;
            _ediEyesPositioningParametersCalculator = ediEyesPositioningParametersCalculator;
            _deviceInformation                 = deviceInformation;
            _context                           = context;
            _presenceAggregator                = presenceAggregator;
        }

        /// <summary>
        /// Runs on every Resume, so a change of device between sessions switches the source. It
        /// resets the calculator and both darken histories first. A Lite device drops the stream,
        /// while any other device creates a stream only if none exists, so repeated Resume calls
        /// reuse it.
        /// </summary>
        private void CheckConstraints()
        {
            lock (_lockObject)
            {
                this.LogDebug("Evaluate what type of device is connected.");

                _ediEyesPositioningParametersCalculator.Reset();
                _latestLeftEyeDarken?.Clear();
                _latestRightEyeDarken?.Clear();

                if (_deviceInformation.DeviceType == TrackingDeviceType.Lite)
                {
                    this.LogDebug("Changing to presence EDI");

                    _isLiteConnected = true;

                    _eyePositionStream?.EyePosition(null);
                    _eyePositionStream = null;

                    this.LogDebug("Completed change.");
                }
                else
                {
                    this.LogDebug("Changed to eye data EDI");

                    _isLiteConnected = false;

                    if (_eyePositionStream == null)
                    {
                        _eyePositionStream = _streamProvider.CreateEyePositionStream(true);
                        // The handler is attached before the stream is enabled, so samples that
                        // arrive once it is enabled already have a receiver.
                        _eyePositionStream.EyePosition(HandleEyePositionData);
                        _eyePositionStream.IsEnabled = true;
                    }

                    this.LogDebug("Completed change.");
                }
            }
        }

        /// <summary>
        /// Lite devices give no eye coordinates here, so a presence change stands in for them.
        /// Present and PresentAtDesktop push a constant sample through the normal path, and
        /// NotPresent collapses both markers. Any other presence value matches no case and changes
        /// nothing.
        /// </summary>
        private void OnPresenceChanged(object sender, UserPresence userPresence)
        {
            Execute.OnUIThreadAsync(async () =>
            {
                switch (userPresence)
                {
                    case UserPresence.Present:
                    case UserPresence.PresentAtDesktop:
                        // Both eyes are marked valid. The two eye positions differ only in the
                        // sign of X, so the calculator gets the same input each time and the
                        // markers sit still.
                        HandleEyePositionData(
                            new EyePositionData(
                                true,
                                true,
                                new Vector3(-32.0f, 77.0f, 600),
                                new Vector3(0.56, .47, 0.45),
                                new Vector3(32.0f, 77.0f, 600),
                                new Vector3(0.40, .47, 0.45),
                                1.7578718884e+07,
                                1.7578718884e+07));
                        LeftEyeVisibility  = Visibility.Visible;
                        RightEyeVisibility = Visibility.Visible;
                        break;

                    case UserPresence.NotPresent:
                        LeftEyeVisibility  = Visibility.Collapsed;
                        RightEyeVisibility = Visibility.Collapsed;
                        break;
                }
            });
        }

        #region Properties

        /// <summary>
        /// Unlike the other eye properties, this setter is public. It is written by Pause,
        /// OnPresenceChanged and RefreshPosition, and every set raises a change notification even
        /// when the value is unchanged.
        /// </summary>
        public Visibility LeftEyeVisibility
        {
            get { return _leftEyeVisibility; }
            set
            {
                _leftEyeVisibility = value;
                NotifyOfPropertyChange("LeftEyeVisibility");
            }
        }

        public Visibility RightEyeVisibility
        {
            get { return _rightEyeVisibility; }
            set
            {
                _rightEyeVisibility = value;
                NotifyOfPropertyChange("RightEyeVisibility");
            }
        }

        /// <summary>
        /// Degrees, set only when both eyes have positions; otherwise it keeps its last value.
        /// </summary>
        public int EyeAngle
        {
            get { return _eyeAngle; }
            private set
            {
                _eyeAngle = value;
                NotifyOfPropertyChange("EyeAngle");
            }
        }

        /// <summary>
        /// Null when the calculator reports no left eye; a null collapses the marker and is still
        /// passed to GetColorDarken.
        /// </summary>
        public Point? LeftEyePosition
        {
            get { return _leftEyePosition; }
            private set
            {
                _leftEyePosition = value;
                NotifyOfPropertyChange("LeftEyePosition");
            }
        }

        public Point? RightEyePosition
        {
            get { return _rightEyePosition; }
            private set
            {
                _rightEyePosition = value;
                NotifyOfPropertyChange("RightEyePosition");
            }
        }

        public int EyeSize
        {
            get { return _eyeSize; }
            private set
            {
                _eyeSize = value;
                NotifyOfPropertyChange("EyeSize");
            }
        }

        public Color LeftEyeColor
        {
            get { return _leftEyeColor; }
            private set
            {
                _leftEyeColor = value;
                NotifyOfPropertyChange("LeftEyeColor");
            }
        }

        public Color RightEyeColor
        {
            get { return _rightEyeColor; }
            private set
            {
                _rightEyeColor = value;
                NotifyOfPropertyChange("RightEyeColor");
            }
        }

        public Thickness LeftEyeMargin
        {
            get { return _leftEyeMargin; }
            private set
            {
                _leftEyeMargin = value;
                NotifyOfPropertyChange("LeftEyeMargin");
            }
        }

        public Thickness RightEyeMargin
        {
            get { return _rightEyeMargin; }
            private set
            {
                _rightEyeMargin = value;
                NotifyOfPropertyChange("RightEyeMargin");
            }
        }

        #endregion

        #region Publics

        /// <summary>
        /// Hidden keeps the markers' layout space while paused. A Lite device stops the presence
        /// subscription on a background task; otherwise the stream is only disabled and kept, so
        /// Resume can enable it again.
        /// </summary>
        public void Pause()
        {
            this.LogDebug("EDI Pause");
            LeftEyeVisibility  = Visibility.Hidden;
            RightEyeVisibility = Visibility.Hidden;

            if (_isLiteConnected)
            {
                StopLITEPresenceStream();
            }
            else
            {
                if (_eyePositionStream != null)
                {
                    _eyePositionStream.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// CheckConstraints runs first so _isLiteConnected matches the current device before a
        /// branch is chosen. A stream it has just created is already enabled, so setting IsEnabled
        /// here matters only for a stream kept from an earlier Pause.
        /// </summary>
        public void Resume()
        {
            this.LogDebug("EDI Resume");

            CheckConstraints();

            if (_isLiteConnected)
            {             
                StartLITEPresenceStream();
            }
            else
            {
                if (_eyePositionStream != null)
                {
                    _eyePositionStream.IsEnabled = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs on the thread pool so the caller does not wait. The flag check under the lock makes
        /// a second start return without subscribing again.
        /// </summary>
        private void StartLITEPresenceStream()
        {
            Task.Run(() =>
            {
                lock (_presenceManagerLock)
                {
                    if (_subscribedToPresence)
                    {
                        return;
                    }

                    this.LogDebug("Create presence manager and start presence stream");

                    _context.SetStateAsync(DeactivatePowerSaveStatePath, new object());
                    _presenceAggregator.RawPresence += OnPresenceChanged;
                    _subscribedToPresence     = true;

                    this.LogDebug("Done creating presence stream");
                }
            });
        }

        /// <summary>
        /// There is no flag check here, so each call sends the activate path and removes the
        /// handler, whether or not a subscription was made.
        /// </summary>
        private void StopLITEPresenceStream()
        {
            Task.Run(() =>
            {
                lock (_presenceManagerLock)
                {
                    this.LogDebug("Abort and stop the presence stream");

                    _context.SetStateAsync(ActivatePowerSaveStatePath, new object());
                    _presenceAggregator.RawPresence -= OnPresenceChanged;
                    _subscribedToPresence     = false;

                    this.LogDebug("Done aborting presence stream");
                }
            });
        }

        /// <summary>
        /// Shared entry for stream samples and the constant presence sample; processing is moved to
        /// the UI thread because it ends in property change notifications.
        /// </summary>
        private void HandleEyePositionData(EyePositionData eyePositionData)
        {
            Execute.OnUIThreadAsync(async () =>
            {
                ProcessEyePosData(eyePositionData);
            });
        }

        /// <summary>
        /// The lock keeps CheckConstraints from resetting the calculator between receiving the
        /// sample and reading its results.
        /// </summary>
        private void ProcessEyePosData(EyePositionData eyePos)
        {
            lock (_lockObject)
            {
                _ediEyesPositioningParametersCalculator.ReceiveGazeData(eyePos); 

                RefreshPosition();
            }
        }

        /// <summary>
        /// The positions must be set before the colors, angle and visibility, because those steps
        /// read the new LeftEyePosition and RightEyePosition.
        /// </summary>
        private void RefreshPosition()
        {
            EyeSize = _ediEyesPositioningParametersCalculator.EyeSize;

            if (_ediEyesPositioningParametersCalculator.LeftEyePosition.HasValue)
            {
                var eyePos = _ediEyesPositioningParametersCalculator.LeftEyePosition.Value;
                LeftEyePosition = new Point(eyePos.X, eyePos.Y);
            }
            else
            {
                LeftEyePosition = null;
            }

            if (_ediEyesPositioningParametersCalculator.RightEyePosition.HasValue)
            {
                var eyePos = _ediEyesPositioningParametersCalculator.RightEyePosition.Value;
                RightEyePosition = new Point(eyePos.X, eyePos.Y);
            }
            else
            {
                RightEyePosition = null;
            }

            LeftEyeColor  = UpdateColorForEye(LeftEyePosition, _latestLeftEyeDarken);
            RightEyeColor = UpdateColorForEye(RightEyePosition, _latestRightEyeDarken);

            if (LeftEyePosition.HasValue && RightEyePosition.HasValue)
            {
                // For example, left (0.5, 0.4) and right (0.4, 0.5) give adjacent 0.1 and opposite
                // -0.1, so Atan2 gives -45 degrees; -45 × 0.67 = -30.15, which Convert.ToInt32
                // rounds to -30.
                var adjacent = LeftEyePosition.Value.X - RightEyePosition.Value.X;
                var opposite = LeftEyePosition.Value.Y - RightEyePosition.Value.Y;

                var angleInRadians      = Math.Atan2(opposite, adjacent);
                var radiansToDegree     = 180.0 / Math.PI;
                // The factor tilts the markers less than the line joining the two eyes does.
                var attenuationToRotate = 0.67;
                EyeAngle = Convert.ToInt32(angleInRadians * radiansToDegree * attenuationToRotate);
            }

            LeftEyeVisibility  = LeftEyePosition.HasValue ? Visibility.Visible : Visibility.Collapsed;
            RightEyeVisibility = RightEyePosition.HasValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The base color comes from the calculator's Distance, so it is the same for both eyes.
        /// The alpha comes from the moving average of darken values: darkens of 0 and 40 average to
        /// 20, giving an alpha of 255 - 20 = 235. A null position still adds a darken value to the
        /// history.
        /// </summary>
        private Color UpdateColorForEye(Point? eyePosition, List<double> latestDarkens)
        {
            Color eyeColor = EyesPositioningParametersCalculator.EyeSizeToEyeColor(_ediEyesPositioningParametersCalculator.Distance);

            double darken = EyesPositioningParametersCalculator.GetColorDarken(eyePosition);

            latestDarkens.Add(darken);

            // One add per call means a single removal keeps the count at or below the maximum.
            if (latestDarkens.Count > MaxNumberOfInterpolatedDarkenValues)
            {
                latestDarkens.RemoveAt(0);
            }

            // The list cannot be empty here because a value was just added.
            var averageDarken = latestDarkens.Average();

            eyeColor.A = (byte) (0xff - averageDarken);

            return eyeColor;
        }
    }
}
