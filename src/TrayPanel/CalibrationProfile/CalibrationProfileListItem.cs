/*
 * Backs one row of the calibration profile list. The full profile name is parsed into a display
 * name and a corrective-lens value, and the item exposes enable, delete, undo-delete and heading
 * text for binding. The IsSelected and IsDeleted setters also raise notifications for the derived
 * IsEnabled, CanDelete and CanUndoDelete, so the bound UI updates together. Items are compared by
 * FullName.
 */
using System;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.UI.Common.Localization;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel.CalibrationProfile
{
    public class CalibrationProfileListItem : PropertyChangedBase
    {
        private string _name;
        private string _fullName;
        private bool _isSelected;
        private bool _isDeleted;
        private bool? _canTestEyeTracking;

        public CalibrationProfileListItem(string fullName, bool? canTestEyeTracking = null, int maxNoOfCharacters = 15)
        {
            // A null name becomes empty before parsing. A parsed name of 19 characters with the
            // default limit of 15 keeps only its first 15 characters.
            FullName = fullName ?? string.Empty;
            var profileData = CalibrationProfileParser.Parse(FullName);

            DisplayName = profileData.Name;
            // Assigned straight to the field, so construction raises no change notifications.
            _canTestEyeTracking = canTestEyeTracking;
            // New items start able to calibrate, so they are enabled unless later deleted.
            CanCalibrate = true;
            if (DisplayName.Length > maxNoOfCharacters)
            {
                DisplayName = DisplayName.Substring(0, maxNoOfCharacters);
            }
            CorrectiveLens = profileData.CorrectiveLens;
        }

        public int MaxNoOfCharacters { get; private set; }


        public bool? CanTestEyeTracking
        {
            get
            {
                return _canTestEyeTracking;
            }
            set
            {
                _canTestEyeTracking = value;
                // CalibarteText depends on this flag, so it is notified too.
                this.NotifyOfPropertyChange(() => CalibarteText);
                NotifyOfPropertyChange("CanTestEyeTracking");
            }
        }

        public Action ClickAction { get; set; }

        /// <summary>
        /// The rules are checked in order: deleted items are disabled; a selected guest that cannot
        /// calibrate is disabled; an item that cannot calibrate is disabled unless
        /// CanTestEyeTracking is exactly true. For example, CanCalibrate false with
        /// CanTestEyeTracking null gives false.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (IsDeleted)
                {
                    return false;
                }
                if (IsGuest && !CanCalibrate && IsSelected)
                {
                    return false;
                }
                if (CanCalibrate == false && CanTestEyeTracking != true)
                {
                    return false;
                }
                return true;
            }
        }


        public string FullName
        {
            get
            {
                return _fullName;
            }
            set
            {
                if (_fullName != value)
                {
                    _fullName = value;
                    NotifyOfPropertyChange("FullName");
                }
            }
        }

        public string CalibarteText
        {
            get
            {
                // The guest check comes first, so a guest name overrides the test flag. A null
                // flag yields an empty string.
                if (CalibrationProfileParser.IsGuest(FullName))
                {
                    return LanguageResources.ProfileView_SecondaryHeading_NewGuest;
                }
                if (_canTestEyeTracking.HasValue)
                {
                    return _canTestEyeTracking == true ? LanguageResources.ProfileView_SecondaryHeading_TestImproveCalibration : LanguageResources.ProfileView_SecondaryHeading_Calibrate;
                }
                return string.Empty;
            }
        }

        public bool IsGuest { get; set; }

        /// <summary>
        /// Selected and guest items can do neither. Otherwise IsDeleted decides which of the two is
        /// true, so CanDelete and CanUndoDelete are never true together.
        /// </summary>
        public bool CanDelete { get { return IsSelected == false && IsGuest == false && IsDeleted == false; } }
        public bool CanUndoDelete { get { return IsSelected == false && IsGuest == false && IsDeleted; } }

        public bool CanCalibrate { get; set; }

        public string DisplayName
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyOfPropertyChange("DisplayName");
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    this.NotifyOfPropertyChange(() => IsEnabled);
                    this.NotifyOfPropertyChange(() => CanUndoDelete);
                    this.NotifyOfPropertyChange(() => CanDelete);
                    NotifyOfPropertyChange("IsSelected");
                }
            }
        }


        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            set
            {
                if (_isDeleted != value)
                {
                    _isDeleted = value;
                    this.NotifyOfPropertyChange(() => IsEnabled);
                    this.NotifyOfPropertyChange(() => CanUndoDelete);
                    this.NotifyOfPropertyChange(() => CanDelete);
                    NotifyOfPropertyChange("IsDeleted");
                }
            }
        }

        public CorrectiveLens CorrectiveLens { get; set; }

        /// <summary>
        /// Any CorrectiveLens value other than False counts as having a lens.
        /// </summary>
        public bool HasCorrectiveLens => CorrectiveLens != CorrectiveLens.False;


        /// <summary>
        /// This overload does not override Equals(object), so collections that use default equality
        /// still compare items by reference.
        /// </summary>
        public bool Equals(CalibrationProfileListItem other)
        {
            if (other == null)
            {
                return false;
            }

            // string.Equals compares ordinally and case-sensitively.
            return ReferenceEquals(other, this) || FullName.Equals(other.FullName);
        }
    }
}
