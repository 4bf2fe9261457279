/*
 * Version-1 conversion that passes itself to an ISettingsConversionLibrary1 as the object through
 * which the library reads source values and reads and writes target values by setting name.
 * RunConversion runs on the base class's background thread and reports through its queued
 * callbacks. Source getters read via GetOriginalSetting; target getters resolve the descriptor
 * without creating missing settings. Every typed setter formats its value as invariant-culture
 * text and goes through one private SetValue, which creates the target setting if needed and
 * validates before writing.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class SettingsConversion1 : SettingsConversion, ISettingsAccess1, ISettingsWrite1
    {
        #region Fields

        /// <summary>
        /// Cleared by Dispose, after which CanConvert returns false.
        /// </summary>
        private ISettingsConversionLibrary1 _conversionLibrary;

        #endregion

        #region Constructor & Cleanup

        public SettingsConversion1(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor, string settingsConversionDirectory, ISynchronizeInvoke synchronizer, ISettingsConversionLibrary1 conversionLibrary) :
            base(targetSidDocument, originalSettings, settingsEditor, settingsConversionDirectory, synchronizer)
        {
            _conversionLibrary = conversionLibrary;
        } // end SettingsConversion1().

        public override void Dispose()
        {
            base.Dispose();
            _conversionLibrary = null;
        } // end Dispose().

        #endregion

        #region Properties

        /// <summary>
        /// True only when a library is present, it was built for the target SID's specification,
        /// and it accepts the source file's SID specification.
        /// </summary>
        public override bool CanConvert
        {
            get { return _conversionLibrary != null && _conversionLibrary.Specification.Equals(TargetSidDocument.Specification) && _conversionLibrary.CanConvertFrom(SourceSettings.SidSpecification); }
        } // end CanConvert

        #endregion

        #region Methods

        /// <summary>
        /// Array overload for the version-1 interface; blocks the calling conversion thread until
        /// the editor finishes, as the base method does.
        /// </summary>
        public void EditSettings(string[] settingsNames)
        {
            base.EditSettings(settingsNames);
        } // end EditSettings

        protected override void RunConversion()
        {
            try
            {
                // The library drives the whole conversion through this object's accessor methods,
                // using the base class's UserMessages for its reports.
                _conversionLibrary.Convert(SourceSettings.SidSpecification, this, UserMessages);
                SignalConversionFinished();
            }
            catch (Exception e)
            {
                // Any exception thrown by the library or by an accessor it called ends the
                // conversion and reaches the failure callback.
                SignalConversionFailed(e);
            } // end try catch
        } // end RunConversion()

        #endregion

        #region Implements ISettingsWrite1

        /// <summary>
        /// Shared by all typed setters: the text is parsed into a TextValue, the target setting is
        /// found or created, and the value is checked before it is written.
        /// </summary>
        private void SetValue(string settingName, string value)
        {
            TextValue textValue = new TextValue(value);
            // Passing true creates the setting in the target file if the conversion is setting a
            // value the file did not yet hold.
            IBasicParameter setting = (IBasicParameter)GetTargetSetting(GetTargetDescriptor(settingName), true);
            ValidateValue(setting, textValue);
            setting.WriteValue(textValue, null, null);
        } // end SetValue()

        #endregion

        #region Implements ISettingsAccess1

        /// <summary>
        /// Turns the not-found exception from GetOriginalSetting, or any other exception during the
        /// lookup, into false.
        /// </summary>
        public bool OriginalSettingsContains(string settingName)
        {
            try
            {
                GetOriginalSetting(settingName);
            }
            catch (Exception)
            {
                return false;
            } // end try catch
            return true;
        } // end OriginalSettingsContains()

        #region IParameterBooleanAccess1
        public bool GetOriginalBooleanValue(string settingName) { return (GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsBoolean(); }
        /// <summary>
        /// Target getters pass false, so asking for a setting absent from the target file throws
        /// rather than adding it.
        /// </summary>
        public bool GetTargetBooleanValue(string settingName) { return (GetTargetSetting(GetTargetDescriptor(settingName), false) as IBasicParameter).TextValue.AsBoolean(); }
        /// <summary>
        /// Invariant formatting keeps the text independent of the current culture; for bool it
        /// yields "True" or "False".
        /// </summary>
        public void SetValue(string settingName, bool value) { SetValue(settingName, value.ToString(CultureInfo.InvariantCulture)); }
        #endregion

        #region IParameterInt16Access1
        public short GetOriginalInt16Value(string settingName) { return (GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsShort(); }
        public short GetTargetInt16Value(string settingName) { return (GetTargetSetting(GetTargetDescriptor(settingName), false) as IBasicParameter).TextValue.AsShort(); }
        public void SetValue(string settingName, short value) { SetValue(settingName, value.ToString(CultureInfo.InvariantCulture)); }
        #endregion

        #region IParameterInt32Access1
        public int GetOriginalInt32Value(string settingName) { return (GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsInt(); }
        public int GetTargetInt32Value(string settingName) { return (GetTargetSetting(GetTargetDescriptor(settingName), false) as IBasicParameter).TextValue.AsInt(); }
        public void SetValue(string settingName, int value) { SetValue(settingName, value.ToString(CultureInfo.InvariantCulture)); }
        #endregion

        #region IParameterUInt8Access1
        public byte GetOriginalUInt8Value(string settingName) { return (GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsByte(); }
        public byte GetTargetUInt8Value(string settingName) { return (GetTargetSetting(GetTargetDescriptor(settingName), false) as IBasicParameter).TextValue.AsByte(); }
        public void SetValue(string settingName, byte value) { SetValue(settingName, value.ToString(CultureInfo.InvariantCulture)); }
        #endregion

        #region IParameterUInt16Access1
        public ushort GetOriginalUInt16Value(string settingName) { return (GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsUShort(); }
        public ushort GetTargetUInt16Value(string settingName) { return (GetTargetSetting(GetTargetDescriptor(settingName), false) as IBasicParameter).TextValue.AsUShort(); }
        public void SetValue(string settingName, ushort value) { SetValue(settingName, value.ToString(CultureInfo.InvariantCulture)); }
        #endregion

        #region IParameterUInt32Access1
        public uint GetOriginalUInt32Value(string settingName) { return (GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsUInt(); }
        public uint GetTargetUInt32Value(string settingName) { return (GetTargetSetting(GetTargetDescriptor(settingName), false) as IBasicParameter).TextValue.AsUInt(); }
        public void SetValue(string settingName, uint value) { SetValue(settingName, value.ToString(CultureInfo.InvariantCulture)); }
        #endregion

        #region IParameterFloat32Access1
        public float GetOriginalFloat32Value(string settingName) { return (GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsFloat(); }
        public float GetTargetFloat32Value(string settingName) { return (GetTargetSetting(GetTargetDescriptor(settingName), false) as IBasicParameter).TextValue.AsFloat(); }
        /// <summary>
        /// The "r" round-trip format writes enough digits for the text to parse back to the same
        /// float.
        /// </summary>
        public void SetValue(string settingName, float value) { SetValue(settingName, value.ToString("r", CultureInfo.InvariantCulture)); }
        #endregion

        #region IParameterFixed16x16Access1
        public decimal GetOriginalFixed16x16Value(string settingName) { return (GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsDecimal(); }
        public decimal GetTargetFixed16x16Value(string settingName) { return (GetTargetSetting(GetTargetDescriptor(settingName), false) as IBasicParameter).TextValue.AsDecimal(); }
        public void SetValue(string settingName, decimal value) { SetValue(settingName, value.ToString(CultureInfo.InvariantCulture)); }
        #endregion

        #region IParameterStringAccess1
        public string GetOriginalStringValue(string settingName) { return (GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsString(); }
        public string GetTargetStringValue(string settingName) { return (GetTargetSetting(GetTargetDescriptor(settingName), false) as IBasicParameter).TextValue.AsString(); }
        /// <summary>
        /// Strings and enumerated values are written as given, with no formatting, but still pass
        /// validation.
        /// </summary>
        public void SetStringValue(string settingName, string value) { SetValue(settingName, value); }
        #endregion

        #region IParameterEnumeratedAccess1
        public string GetOriginalEnumeratedValue(string settingName) { return (GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsString(); }
        public string GetTargetEnumeratedValue(string settingName) { return (GetTargetSetting(GetTargetDescriptor(settingName), false) as IBasicParameter).TextValue.AsString(); }
        public void SetEnumeratedValue(string settingName, string value) { SetValue(settingName, value); }
        #endregion
        #endregion
    } // end class SettingsConversion1
} // end namespace Obtanix.Settings
