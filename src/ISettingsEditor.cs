using System;
using System.Collections.Generic;

using Obtanix.Sid;

namespace Obtanix.Settings
{
	// Interface used to edit setting files offine
	public interface ISettingsEditor
	{
		// Descriptors contain the communication information for the parameters
		void EditSettings(
			SettingsFile settings,
			IList<IParameterDescriptor> descriptors,
			Action editSettingsFinished);
	}
}
