/*
 * Provides a fixed en-US culture for formatting settings, and a serializable header that records
 * the SID specification and identifier a settings document was made for. The header also holds
 * notes, a description, partial-settings flags and a load message. Its deserialization constructor
 * reads fields according to the save-format version in the streaming context, while GetObjectData
 * writes all nine fields every time. Clone copies the header for undo, and RenderHeader passes
 * date, application and SID file name to an export formatter.
 */
#region Using Directives

using System;
using System.IO;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Utility;

#endregion Using Directives

namespace Obtanix.Settings
{
    public class SettingsFormatProvider : CultureInfo
    {
        /// <summary>
        /// Passing false for useUserOverride stops the user's regional settings from changing
        /// number and date formats, so settings text formats the same way on every machine.
        /// </summary>
        private SettingsFormatProvider() : base("en-US", false)
        {
        }


        /// <summary>
        /// The constructor is private, so this shared instance is the only one that can be
        /// obtained.
        /// </summary>
        public static SettingsFormatProvider Singleton = new SettingsFormatProvider();
    }

    [Serializable]
    public class SettingsHeader : ISerializable, ICloneable
    {
        /// <summary>
        /// Notes, the flags and the load message keep their field initializer defaults.
        /// </summary>
        public SettingsHeader(string sidSpecification, ApplicationIdentifier sidIdentifier, string applicationDescription)
        {
            _sidSpecification = sidSpecification;
            _sidIdentifier = sidIdentifier;
            _applicationDescription = applicationDescription;
        }

        /// <summary>
        /// When the context carries no object, none of the version checks pass: the identifier is
        /// read as an object, and the fields added in versions 12 and 18 keep their defaults. A
        /// context object of another type makes the cast throw.
        /// </summary>
        public SettingsHeader(SerializationInfo info, StreamingContext context)
        {
            // Before version 9 the identifier was stored as a plain string, so it is rebuilt here
            // with the ".sid" extension.
            if ((context.Context != null) && (((DocumentSerializationContext)context.Context).Version < 9))
            {
                _sidIdentifier = new ApplicationIdentifier(info.GetString("_sidIdentifier"), ".sid");
            }
            else
            {
                _sidIdentifier = (ApplicationIdentifier)info.GetValue("_sidIdentifier", typeof(ApplicationIdentifier));
            }

            // Only version 12 and later stores this flag; older files leave it false.
            if ((context.Context != null) && (((DocumentSerializationContext)context.Context).Version > 11))
            {
                _strictSpecificationCompatibility = info.GetBoolean("_strictSpecificationCompatibility");
            }

            // added in version 18 of the save format
            if ((context.Context != null) && (((DocumentSerializationContext)context.Context).Version > 17))
            {
                _partialSettingsCreationAllowed = info.GetBoolean("_partialSettingsCreationAllowed");
                _isPartial = info.GetBoolean("_isPartial");
                _loadMessage = info.GetString("_loadMessage");
                _showLoadMessageAsWarning = info.GetBoolean("_showLoadMessageAsWarning");
            }

            // These three strings are present in every version, so they are read unconditionally.
            _sidSpecification = info.GetString("_sidSpecification");
            _notes = info.GetString("_notes");
            _applicationDescription = info.GetString("_applicationDescription");
        }


        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_sidSpecification", _sidSpecification);
            info.AddValue("_sidIdentifier", _sidIdentifier);
            // Null notes and a null load message are stored as empty strings, so they come back as
            // empty rather than null after loading.
            info.AddValue("_notes", _notes ?? string.Empty);
            info.AddValue("_applicationDescription", _applicationDescription);
            info.AddValue("_strictSpecificationCompatibility", _strictSpecificationCompatibility);
            info.AddValue("_partialSettingsCreationAllowed", _partialSettingsCreationAllowed);
            info.AddValue("_isPartial", _isPartial);
            info.AddValue("_loadMessage", _loadMessage ?? string.Empty);
            info.AddValue("_showLoadMessageAsWarning", _showLoadMessageAsWarning);
        }

        public string SidSpecification
        {
            get { return _sidSpecification; }
            set { _sidSpecification = value; }
        }

        public ApplicationIdentifier SidIdentifier
        {
            get { return _sidIdentifier; }
            set { _sidIdentifier = value; }
        }

        public string ApplicationDescription
        {
            get { return _applicationDescription; }
            set { _applicationDescription = value; }
        }

        public string Notes
        {
            get { return _notes; }
            set { _notes = value; }
        }

        public bool StrictSpecificationCompatibility
        {
            get { return _strictSpecificationCompatibility; }
            set { _strictSpecificationCompatibility = value; }
        }

        /// <summary>
        /// Specifies whether a settigns can be created using a subset of settings.
        /// If true, a SettingsList can be creationg using only a subset of sid settings.
        /// </summary>
        public bool PartialSettingsCreationAllowed
        {
            get { return _partialSettingsCreationAllowed; }
            set { _partialSettingsCreationAllowed = value; }
        }

        /// <summary>
        /// Specifies whether the settings file only contains a subset of settings not available 
        /// with this application's sid file.
        /// </summary>
        public bool IsPartial
        {
            get { return _isPartial; }
            set { _isPartial = value; }
        }

        public string LoadMessage
        {
            get { return _loadMessage;  }
            set { _loadMessage = value; }
        }

        public bool ShowLoadMessageAsWarning
        {
            get { return _showLoadMessageAsWarning;  }
            set { _showLoadMessageAsWarning = value; }
        }

        /// <summary>
        /// Clones the wrapped object. Used for Undo functionality.
        /// </summary>
        public object Clone()
        {
            // The identifier is shared by reference, not duplicated.
            return new SettingsHeader(SidSpecification, SidIdentifier, ApplicationDescription) { Notes = Notes,
                StrictSpecificationCompatibility = StrictSpecificationCompatibility, PartialSettingsCreationAllowed = PartialSettingsCreationAllowed,
                IsPartial = IsPartial, LoadMessage = LoadMessage, ShowLoadMessageAsWarning = ShowLoadMessageAsWarning };
        }

        /// <summary>
        /// The 2-by-3 array holds labels in row 0 and values in row 1, one column per item. For
        /// example, column 2 pairs "SID File Name:" with the identifier's file name. The date uses
        /// the current culture, not SettingsFormatProvider.
        /// </summary>
        public void RenderHeader(string fileName, IExportFormatter formatter, string additionalText)
        {
            string[,] headerData = new string[2, 3];
            headerData[0, 0] = "Date:";
            headerData[1, 0] = DateTime.Now.ToString(DateTimeFormatInfo.CurrentInfo);
            headerData[0, 1] = "Application:";
            headerData[1, 1] = _applicationDescription;
            headerData[0, 2] = "SID File Name:";
            headerData[1, 2] = _sidIdentifier.AsFilename;

            // Notes always come first, followed by a blank line. With empty notes the text
            // therefore starts with two newlines.
            additionalText = _notes + "\n\n" + additionalText;
            formatter.RenderHeader(fileName, headerData, additionalText);
        }

        private string _sidSpecification;
        private ApplicationIdentifier _sidIdentifier = new ApplicationIdentifier();
        private string _notes = string.Empty;
        private string _applicationDescription;
        private bool _strictSpecificationCompatibility;
        private bool _partialSettingsCreationAllowed;
        private bool _isPartial;
        private string _loadMessage = string.Empty;
        /// <summary>
        /// A load message defaults to being shown as a warning, including for files older than
        /// version 18 that never stored this flag.
        /// </summary>
        private bool _showLoadMessageAsWarning = true;

    }
}
