/*
 * Holds the project metadata that XmlSerializer reads and writes. Members marked XmlElement are
 * written, while Directory, LegacyProject, LastChangeTime, ScanTimeConnectionLimits and computed
 * values exist only in memory. Most setters go through the base class's SetProperty. The change
 * time is saved through its text form LastChangeTimeString. ProjectProperties checks the software
 * id range and derives a connection count from the scan time and the in-memory limits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using FenriRix.Base;
using FenriRix.Base.Serialize;
using FenriRix.Utilities;
using RenvarelLib;
using RenvarelLib.Events;

namespace FenriRix.Models
{
    [Serializable]
    [XmlRoot(ElementName = "ProjectInfo")]
    public class ProjectInfo : NotifyPropertyChanged
    {
        private string _Name;
        private string _Directory;
        private string _DriveModel;
        private string _SelectedPlatform;
        private ProjectProperties _Properties;
        private bool _LegacyProject;
        private DateTime _LastChangeTime;

        public ProjectInfo()
        {
            // Properties is never null right after construction, so callers can reach nested
            // settings at once.
            Properties = new ProjectProperties();
        }

        [XmlElement("Name")]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                SetProperty(ref _Name, value);
            }
        }

        [XmlIgnore]
        public string Directory
        {
            get
            {
                return _Directory;
            }
            set
            {
                SetProperty(ref _Directory, value);
            }
        }

        [XmlElement("DriveModel")]
        public string DriveModel
        {
            get
            {
                return _DriveModel;
            }
            set
            {
                SetProperty(ref _DriveModel, value);
            }
        }

        [XmlElement("SelectedPlatform")]
        public string SelectedPlatform
        {
            get
            {
                return _SelectedPlatform;
            }
            set
            {
                SetProperty(ref _SelectedPlatform, value);
            }
        }

        [XmlElement("Properties")]
        public ProjectProperties Properties
        {
            get
            {
                return _Properties;
            }
            set
            {
                SetProperty(ref _Properties, value);
            }
        }

        [XmlIgnore]
        public bool LegacyProject
        {
            get
            {
                return _LegacyProject;
            }
            set
            {
                SetProperty(ref _LegacyProject, value);
            }
        }

        [XmlIgnore]
        public DateTime LastChangeTime
        {
            get
            {
                return _LastChangeTime;
            }
            set
            {
                // Unlike the other setters, this writes the field directly and does not go through
                // SetProperty.
                _LastChangeTime = value;
            }
        }

        [XmlElement("LastChangeTimestamp")]
        public string LastChangeTimeString
        {
            get
            {
                // The time is converted to UTC and written with the universal sortable pattern
                // "u", which ends in Z.
                return _LastChangeTime.ToUniversalTime().ToString("u");
            }
            set
            {
                // AssumeUniversal treats text without a zone as UTC, and the parsed value comes
                // back as local time; the getter's ToUniversalTime restores UTC. Parsing uses the
                // UI culture, not the invariant one. If parsing fails, TryParse sets the field to
                // DateTime.MinValue rather than keeping the old value.
                DateTime.TryParse(value, CultureInfo.CurrentUICulture, DateTimeStyles.AssumeUniversal, out _LastChangeTime);
            }
        }

        [XmlElement("SpecialParameters")]
        public ProjectSpecialParameters SpecialParameters { get; set; }
    }

    [Serializable]
    public class ProjectProperties : NotifyPropertyChanged
    {
        /// <summary>
        /// The field initializer and the constructor both apply this value, so a new instance
        /// starts with SoftwareId 1.
        /// </summary>
        private const int DefaultSoftwareId = 1;

        private string _Author;
        private string _Company;
        private string _Machine;
        private string _Function;
        private string _Comments;
        private int? _SoftwareId = DefaultSoftwareId;
        private bool? _IsProjectLocked = false;
        private bool? _IsPublicProject = false;
        private string _UserID;
        private int _ScanTime;
        private IEnumerable<IScanTimeConnectionLimit> _ScanTimeConnectionLimits;

        public ProjectProperties()
        {
            SoftwareId = DefaultSoftwareId;
        }

        [XmlElement("Author")]
        public string Author
        {
            get
            {
                return _Author;
            }
            set
            {
                SetProperty(ref _Author, value);
            }
        }

        [XmlElement("Company")]
        public string Company
        {
            get
            {
                return _Company;
            }
            set
            {
                SetProperty(ref _Company, value);
            }
        }

        [XmlElement("Machine")]
        public string Machine
        {
            get
            {
                return _Machine;
            }
            set
            {
                SetProperty(ref _Machine, value);
            }
        }

        [XmlElement("Function")]
        public string Function
        {
            get
            {
                return _Function;
            }
            set
            {
                SetProperty(ref _Function, value);
            }
        }

        [XmlElement("Comments")]
        public string Comments
        {
            get
            {
                return _Comments;
            }
            set
            {
                SetProperty(ref _Comments, value);
            }
        }

        [XmlElement("SoftwareID")]
        public int? SoftwareId
        {
            get
            {
                return _SoftwareId;
            }
            set
            {
                // A null assignment is ignored and keeps the current id, so the property can never
                // be set back to null.
                if (!value.HasValue)
                    return;

                // Valid ids run from 0 to 65535 inclusive: 65535 is stored, while 65536 or -1
                // throws an ArgumentException with a localized message and leaves the old value.
                if (value > 65535 || value < 0)
                    throw new ArgumentException(CultureManager.GetLocalizedString("ProjectProperties_InvalidSoftwareID"));

                SetProperty(ref _SoftwareId, value);
            }
        }

        [XmlElement("IsProjectLocked")]
        public bool? IsProjectLocked
        {
            get
            {
                return _IsProjectLocked;
            }
            set
            {
                SetProperty(ref _IsProjectLocked, value);
            }
        }

        [XmlElement("IsPublicProject")]
        public bool? IsPublicProject
        {
            get
            {
                return _IsPublicProject;
            }
            set
            {
                SetProperty(ref _IsPublicProject, value);
            }
        }

        [XmlElement("UserID")]
        public string UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                SetProperty(ref _UserID, value);
            }
        }

        [XmlElement("ScanTime")]
        public int ScanTime
        {
            get
            {
                return _ScanTime;
            }
            set
            {
                SetProperty(ref _ScanTime, value);
            }
        }

        [XmlIgnore]
        public IEnumerable<IScanTimeConnectionLimit> ScanTimeConnectionLimits
        {
            get
            {
                return _ScanTimeConnectionLimits;
            }
            set
            {
                SetProperty(ref _ScanTimeConnectionLimits, value);
            }
        }
        
        [XmlIgnore]
        public int? ScanTimeBasedNumberOfConnections
        {
            get
            {
                // Returns the NumberOfConnections of the first limit whose SelectValue equals
                // ScanTime, or null when no limits are set or none match. For example, with
                // ScanTime 10 and limits for 5 and 10, the count of the 10 entry is returned.
                return ScanTimeConnectionLimits?.FirstOrDefault(s => s.SelectValue == ScanTime)?.NumberOfConnections;
            }
        }

        [XmlIgnore]
        public bool PublicMessageAlreadyDisplayed { get; set; }
    }
}
