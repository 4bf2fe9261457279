/*
 * Runs one settings-file conversion as a small state machine. Start picks the outcome: a
 * compatible file succeeds at once; a partial file fails if the SID disallows partial settings; a
 * conversion library that can convert raises ReadyToConvert; strict enforcement fails; anything
 * else raises SpecificationMismatch. After ReadyToConvert the caller must call ConvertSettings,
 * whose result comes back through ConversionFinished or ConversionFailed. Cancel and Dispose move
 * to the cancelled state, so results that arrive afterwards are ignored.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using Obtanix.Sid;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
   public class ConvertSettingsProcedure : IDisposable
   {
      /// <summary>
      /// Finished is true only for the last two states; ReadyToConvert and SpecificationMismatch
      /// are waiting states where the caller still has to act.
      /// </summary>
      private enum State { Initial, ReadyToConvert, SpecificationMismatch, ConversionCancelledOrFailed, ConversionSucceeded };

      public event Action<string> ReadyToConvert;
      public event Action<string> SpecificationMismatch;

      private State              _currentState = State.Initial;
      private SettingsFile       _settingsFile;
      private SettingsConversion _settingsConversion;

      private readonly ISettingsEditor     _settingsEditor;
      private readonly string              _conversionLibraryDirectory;
      private readonly Action<SettingsFile> _conversionFinished;
      private readonly ISidDocument         _sidDocument;
      private readonly ISynchronizeInvoke   _dispatcher;
      /// <summary>
      /// Not readonly because SignalFailed nulls it after the first call, so the failure callback
      /// fires at most once.
      /// </summary>
      private          Action<string>       _conversionFailed;

      public ConvertSettingsProcedure(SettingsFile            settingsFile,
                                      string                  conversionLibraryDirectory,
                                      ISettingsEditor         settingsEditor,
                                      ISidDocument            sidDocument,
                                      Action<SettingsFile>    conversionFinished,
                                      Action<string>          conversionFailed,
                                      ISynchronizeInvoke      dispatcher)
      {
         _settingsFile               = settingsFile;
         _settingsEditor             = settingsEditor;
         _sidDocument                = sidDocument;
         _conversionLibraryDirectory = conversionLibraryDirectory;
         _conversionFinished         = conversionFinished;
         _conversionFailed           = conversionFailed;
         _dispatcher                 = dispatcher;
      }

      public void Dispose()
      {
         // Unlike Cancel, this changes state without invoking the failure callback, yet it still
         // makes the guards in ConversionFinished and ConversionFailed drop any later result.
         _currentState = State.ConversionCancelledOrFailed;
         ClearDelegates();
      }

      private void ClearDelegates()
      {
         ReadyToConvert       = null;
         SpecificationMismatch = null;
      }

      public bool Finished
      {
         get { return _currentState == State.ConversionCancelledOrFailed || _currentState == State.ConversionSucceeded; }
      }
   
      public void Start()
      {
         // Start may run only once; a second call throws InvalidOperationException because the
         // state has already left Initial.
         VerifyCurrentStateIs(State.Initial);

         if (_settingsFile.IsCompatibleWith(_sidDocument))
         {
            SignalConverted();
            return;
         }

         if (_settingsFile.IsPartial && !_sidDocument.AllowPartialSettingsCreation)
         {
            SignalFailed("This settings file cannot be converted because it is a partial settings file and the target SID does not allow partial settings files.");
            return;
         }

         // With a null directory no library is searched, and control falls through to the
         // strict-enforcement check.
         if (_conversionLibraryDirectory != null)
         {
            // Only the builder is disposed here; the built conversion is kept in
            // _settingsConversion for ConvertSettings to use.
            using (var settingsConversionBuilder = new SettingsConversionBuilder(_sidDocument,
                                                                                 _settingsFile,
                                                                                 _settingsEditor,
                                                                                 _conversionLibraryDirectory,
                                                                                 _dispatcher))
            {
               _settingsConversion = settingsConversionBuilder.Build();
               // A null conversion or one reporting CanConvert false is treated the same as having
               // no library.
               if (_settingsConversion != null && _settingsConversion.CanConvert)
               {
                  SignalReadyToConvert();
                  return;
               }
            }
         }

         if (_sidDocument.EnforceStrictSettingsConversion)
         {
            Trace.WriteLine(string.Format("Could not convert {0} settings file to {1} specification because no conversion library found",
                                          _settingsFile.FilePath,
                                          _sidDocument.Specification));
            SignalFailed("This settings file could not be converted to match the device application and it cannot be loaded into this device.");
            return;
         }

         // Only reached when the SID does not enforce strict conversion, so the mismatch is left
         // for the event's subscribers to handle.
         SignalSpecificationMismatch();
      }

      /// <summary>
      /// Cancel is accepted in any state. Once a failure has already been signalled, the callback
      /// is cleared, so only the state is set again.
      /// </summary>
      public void Cancel(string reason)
      {
         SignalFailed(reason);
      }

      public void ConvertSettings(IUserMessages userMessages)
      {
         // Throws unless Start ended in ReadyToConvert, which also guarantees _settingsConversion
         // is non-null and able to convert.
         VerifyCurrentStateIs(State.ReadyToConvert);

         Trace.WriteLine("Converting a settings file from " + _settingsFile.SidSpecification + " to " + _sidDocument.Specification);
         try
         {
            _settingsConversion.Convert(_settingsFile.FilePath, userMessages, ConversionFinished, ConversionFailed);
         }
         catch (Exception ex)
         {
            // An exception thrown by Convert itself is routed to the same failure path as a
            // failure reported through the callback.
            ConversionFailed(ex.ToString());
         }
      }

      private void ConversionFinished(SettingsFile convertedSettings)
      {
         // Drops a result that arrives after Cancel, Dispose or an earlier failure.
         if (_currentState == State.ConversionCancelledOrFailed)
            return;

         // Replaces the source file so the success callback receives the converted settings rather
         // than the original.
         _settingsFile = convertedSettings;
         SignalConverted();
      }

      private void ConversionFailed(string failure)
      {
         if (_currentState == State.ConversionCancelledOrFailed)
            return;
      
         // The full failure text goes only to the trace, while the user sees the generic message
         // that points to the diagnostic log.
         Trace.WriteLine("Error converting settings file: " + failure);
         SignalFailed("Settings file could not be converted.  Select 'Help' and then 'Diagnostic Log...' from the menu for details.");
      }
    
      private void SignalReadyToConvert()
      {
         _currentState = State.ReadyToConvert;
         if (ReadyToConvert != null)
            ReadyToConvert("Converting a settings file from "  + _settingsFile.SidSpecification + " to " + _sidDocument.Specification);
      }

      private void SignalConverted()
      {
         _currentState = State.ConversionSucceeded;
         _conversionFinished(_settingsFile);
      }

      private void SignalSpecificationMismatch()
      {
         _currentState = State.SpecificationMismatch;
         if (SpecificationMismatch != null)
            SpecificationMismatch("The settings file is not strictly compatible with the device's application.");
      }

      private void SignalFailed(string failure)
      {
         _currentState = State.ConversionCancelledOrFailed;
         if (_conversionFailed != null)
         {
            _conversionFailed(failure);
            // Clearing the callback means a second failure, such as Cancel after a failed
            // conversion, only updates the state.
            _conversionFailed = null;
         }
      }

      private void VerifyCurrentStateIs(State expectedState)
      {
         if (_currentState != expectedState)
            throw new InvalidOperationException();
      }
   }
}
