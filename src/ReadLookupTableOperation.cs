/*
 * Reads the output array of a lookup table and then its index arrays, one at a time, and adds
 * their text values to the settings file as one lookup table setting. Each array is either handled
 * at once if it already has a value, or read by subscribing to its ValueUpdated event and
 * requesting an update at this operation's priority. On success or on an error, the finished
 * listener is told and then cleared.
 */
using System;
using System.Collections.Generic;

using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    public class ReadLookupTableOperation
    {
        private readonly LookupTableParameter _lookupTableParameter;
        private Action<ReadLookupTableOperation> _finishedListener;
        private readonly ISettingsFile _settingsFile;

        private IArrayParameter _currentArray;
        private readonly int _priority;
        private readonly List<TextValue> _indexValues = new List<TextValue>();
        private TextValue _outputValue;

        public ReadLookupTableOperation(ISettingsFile settingsFile, LookupTableParameter lookupTableParameter, int priority, Action<ReadLookupTableOperation> finishedListener)
        {
            _settingsFile = settingsFile;
            _lookupTableParameter = lookupTableParameter;
            _priority = priority;
            _finishedListener = finishedListener;
            SetCurrentArray(_lookupTableParameter.OutputArray);
        }

        /// <summary>
        /// Uses a priority of 250 for the array updates.
        /// </summary>
        public ReadLookupTableOperation(ISettingsFile settingsFile, LookupTableParameter lookupTableParameter, Action<ReadLookupTableOperation> finishedListener)
            : this(settingsFile, lookupTableParameter, 250, finishedListener)
        {
        }

        public LookupTableParameter Parameter
        {
            get { return _lookupTableParameter; }
        }

        public bool Successful { get; private set; }

        /// <summary>
        /// Unsubscribes from the array being read, so a later update of it no longer drives this
        /// operation. The finished listener is not called here.
        /// </summary>
        public void Abort()
        {
            if (_currentArray != null)
            {
                _currentArray.ValueUpdated -= this.ArrayValuesUpdated;
                _currentArray = null;
            }
        }

        /// <summary>
        /// When the array already has a value, the handler runs at once. So the whole chain can
        /// finish, listener included, inside the constructor.
        /// </summary>
        private void SetCurrentArray(IArrayParameter newCurrentArray)
        {
            _currentArray = newCurrentArray;
            if (_currentArray.IsValued)
            {
                ArrayValuesUpdated(_currentArray);
            }
            else
            {
                _currentArray.ValueUpdated += this.ArrayValuesUpdated;
                _currentArray.UpdateValue(_priority);
            }
        }

        private void ArrayValuesUpdated(IParameter parameter)
        {
            try
            {
                // An update that leaves the array without a value counts as a failed read.
                if (!_currentArray.IsValued)
                {
                    throw new Exception("Array not valued after update");
                }

                // The current array shows how far the read has got: output array, then the first
                // index array, then the second. Each switch returns early, so the setting is only
                // added after the last array has been read.
                if (_currentArray == _lookupTableParameter.OutputArray)
                {
                    _outputValue = _currentArray.TextValue;
                    _currentArray.ValueUpdated -= this.ArrayValuesUpdated;
                    SetCurrentArray(_lookupTableParameter.IndexArrays[0]);
                    return;
                }
                else if (_currentArray == _lookupTableParameter.IndexArrays[0])
                {
                    _indexValues.Add(_currentArray.TextValue);

                    // With only one index array, control falls through and the setting is added
                    // now.
                    if (_lookupTableParameter.IndexArrays.Length > 1)
                    {
                        _currentArray.ValueUpdated -= this.ArrayValuesUpdated;
                        SetCurrentArray(_lookupTableParameter.IndexArrays[1]);
                        return;
                    }
                }
                else
                {
                    _indexValues.Add(_currentArray.TextValue);
                }
            }
            catch (Exception ex)
            {
                // Hidden arrays are named in the trace by their communication properties instead
                // of their name.
                string errorMessage = _currentArray.IsHidden 
                                    ? _currentArray.Descriptor.CommunicationProperties.ToString()
                                    : _currentArray.Name.ToString();
                System.Diagnostics.Trace.WriteLine(String.Format("Error reading lookup table array ({0}) {1}", errorMessage, ex.Message), "Save Settings");
                SignalFinished(false);
                _currentArray.ValueUpdated -= this.ArrayValuesUpdated;
                return;
            }

            // Create the new setting
            _settingsFile.AddSetting(_lookupTableParameter.Descriptor, _outputValue, _indexValues);
            SignalFinished(true);
            _currentArray.ValueUpdated -= this.ArrayValuesUpdated;
        }

        private void SignalFinished(bool successful)
        {
            Successful = successful;

            if (_finishedListener != null) 
            {
                _finishedListener(this);
            }
            // Clearing the listener means a second call can't notify it again.
            _finishedListener = null;
        }
    }
}
