/*
 * Groups an output array and its index arrays into one parameter. Most members apply to every
 * array. Valued means all are valued, changed means any is changed, and aborts and ValueUpdated
 * subscriptions go to each array. WriteValue writes every array and reports once at the end.
 * Visibility follows only the output array, and the table has no cache of its own.
 */
using System;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A lookup table: an output array and its index arrays.
    /// </summary>
    [Serializable]
    public class LookupTableParameter : ParameterBase
    {
        private readonly LookupTableDescriptor _descriptor;
        private readonly IArrayParameter _outputArray;
        private readonly IArrayParameter[] _indexArrays;

        public LookupTableParameter(LookupTableDescriptor descriptor, IArrayParameter outputArray, IArrayParameter[] indexArrays)
        {
            _descriptor = descriptor;
            _outputArray = outputArray;
            _indexArrays = indexArrays;
        }

        public LookupTableDescriptor Descriptor { get { return _descriptor; } }
        public IArrayParameter OutputArray { get { return _outputArray; } }
        public IArrayParameter[] IndexArrays { get { return _indexArrays; } }

        /// <summary>
        /// The output or index array of that name among the lookup tables.
        /// </summary>
        public static IArrayParameter FindArray(System.Collections.ICollection lookupTables, ParameterName name)
        {
            // Searches the tables in order, each output array before its index arrays, and gives
            // the first with that name or null. A non-table element makes Cast throw
            // InvalidCastException.
            return lookupTables.Cast<LookupTableParameter>().SelectMany(table => table.Arrays).FirstOrDefault(array => array.Name.Equals(name));
        }

        /// <summary>
        /// The output array, then the index arrays.
        /// </summary>
        private IArrayParameter[] Arrays
        {
            // A new array is built on each read, so its order (output first) holds while callers
            // loop over it.
            get { return new[] { _outputArray }.Concat(_indexArrays).ToArray(); }
        }

        public override ParameterName Name { get { return _descriptor.Name; } }
        public override bool IsHidden { get { return _outputArray.IsHidden; } }
        public override bool IsValued { get { return Arrays.All(array => array.IsValued); } }
        /// <summary>
        /// Only arrays that derive from ParameterBase can report changes; others are skipped by
        /// OfType.
        /// </summary>
        public override bool HasChanges { get { return Arrays.OfType<ParameterBase>().Any(array => array.HasChanges); } }

        public override void ClearChanges()
        {
            foreach (ParameterBase array in Arrays.OfType<ParameterBase>())
            {
                array.ClearChanges();
            }
        }

        /// <summary>
        /// Every array's ValueUpdated is hooked, so the table raises its own event once for each
        /// array that updates.
        /// </summary>
        protected override void Listen(bool listen)
        {
            foreach (IArrayParameter array in Arrays)
            {
                if (listen)
                {
                    array.ValueUpdated += SourceUpdated;
                }
                else
                {
                    array.ValueUpdated -= SourceUpdated;
                }
            }
        }

        public override void AbortWriteRequest()
        {
            foreach (IArrayParameter array in Arrays)
            {
                array.AbortWriteRequest();
            }
        }

        /// <summary>
        /// Writes every array; writeFinished follows the last one, with success only if all
        /// succeeded.
        /// </summary>
        public override void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            // The counter and the success flag are shared by all the callbacks. With an output and
            // two index arrays, pending starts at 3. If the second array reports false, the third
            // callback calls writeFinished(false).
            IArrayParameter[] arrays = Arrays;
            int pending = arrays.Length;
            bool succeeded = true;
            foreach (IArrayParameter array in arrays)
            {
                array.WriteValue(parameterDocument, delegate (bool arraySucceeded)
                {
                    succeeded &= arraySucceeded;
                    // The output array is always in the list, so pending starts at 1 or more. The
                    // arrays are still written when writeFinished is null.
                    if (--pending == 0 && writeFinished != null)
                    {
                        writeFinished(succeeded);
                    }
                });
            }
        }
    }
}
