/*
 * Holds a structure parameter's value in memory. Writes store the value and complete at once with
 * success, and reads only raise ValueUpdated. HasChanges records whether a write has happened
 * since ClearChanges. Serialization keeps only the descriptor and the text value.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

using System;
using System.Runtime.Serialization;

namespace Obtanix.Settings
{
	[Serializable]
	internal class StructureParameterValueCache : IStructureParameterValueCache, IUpdateValue, ISerializable
	{
		public StructureParameterValueCache(StructureParameterDescriptor descriptor)
		{
			_descriptor = descriptor;
			TextValue = _descriptor.InitialValue;
		}

		/// <summary>
		/// Starts from the descriptor's initial value through the other constructor, then replaces
		/// it with value.
		/// </summary>
		public StructureParameterValueCache(StructureParameterDescriptor descriptor, TextValue value) : this(descriptor)
		{
			TextValue = value;
		}

		protected StructureParameterValueCache(SerializationInfo info, StreamingContext context)
		{
			_descriptor = (StructureParameterDescriptor)info.GetValue("_descriptor", typeof(StructureParameterDescriptor));
			TextValue = (TextValue)info.GetValue("TextValue", typeof(TextValue));
		}

		/// <summary>
		/// Stores the same two keys the serialization constructor reads. _hasChanges is not stored,
		/// so a deserialized cache starts without changes.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_descriptor", _descriptor);
			info.AddValue("TextValue", TextValue);
		}

		public event Action ValueUpdated;

		public bool IsWriting
		{
			get { return false; }
		}

		public bool IsValued
		{
			get { return TextValue != null; }
		}

		public void BeUnvalued()
		{
		}

		/// <summary>
		/// Completes synchronously in this order: store the value, report success, raise
		/// ValueUpdated, then set HasChanges, which raises Changed. The priority argument is
		/// ignored.
		/// </summary>
		public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, Int32 priority)
		{
			TextValue = value;

			if (writeFinished != null)
			{
				writeFinished(true);
			}

			IndicateValueUpdated();

			HasChanges = true;
		}

		public void AbortReadRequest()
		{
		}

		public void AbortWriteRequest()
		{
		}

		public bool IsReadRestricted
		{
			get { return false; }
		}

		public bool IsWriteRestricted
		{
			get { return false; }
		}

		public TextValue TextValue
		{
			get;
			private set;
		}

		public bool HasChanges
		{
			get
			{
				return _hasChanges;
			}
			private set
			{
				_hasChanges = value;
				if (Changed != null)
				{
					Changed();
				}
			}
		}

		public void ClearChanges()
		{
			HasChanges = false;
		}

		public event Action Changed;

		/// <summary>
		/// Reads nothing; it only raises ValueUpdated for the value already held.
		/// </summary>
		public void UpdateValue()
		{
			IndicateValueUpdated();
		}

		public ISession Session { get { return null; } set { throw new InvalidOperationException("The method or operation is not implemented."); } }

		public void UpdateValue(int priority)
		{
			UpdateValue();
		}

		private void IndicateValueUpdated()
		{
			if (ValueUpdated != null)
			{
				ValueUpdated();
			}
		}

		private readonly StructureParameterDescriptor _descriptor;
		private bool _hasChanges;
	}
}
