/*
 * Wraps native metadata objects in four disposable classes. Each class holds a
 * CFunctions.MetaDataHandle and passes it to C-layer calls. MetaDataBase is built from a RawImage;
 * it hands out MetaObject values by path and a MetaListIterator over its contents. A
 * MetaListIterator creates nested list iterators and MetaDataIterator instances, and those in turn
 * yield MetaObject values. The MetaObject and MetaDataBase constructors check a marker field
 * written by the native create call before they store the handle, while the iterators get empty
 * handles that a parent's native create call fills in afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using GARTARO.ImageSdk.CInterface;


namespace GARTARO.ImageSdk
{
    /// <summary>
    /// A single metadata value reached through mMetaHandle. Getters take a ref bool that they
    /// overwrite with an error flag, and most setters return true only when the native status is 0.
    /// </summary>
    public class MetaObject : IDisposable
    {
        // GCHandle and abi marker for NativeMemoryRef
        // This is needed because the NativeMemoryRef class cant reference this class to avoid recursion
        internal GCHandle mGcHandle;
        /// <summary>
        /// Compares the marker written by the native layer with the fixed expected value and throws
        /// AbiBoundaryInconsistencyException on mismatch, so a layout disagreement between the
        /// managed and native structs is reported at construction.
        /// </summary>
        private void CheckBoundary(UInt32 value)
        {
            if (value != 0xFACEC0DEu) { throw new AbiBoundaryInconsistencyException("The bridging to C layer yielded inconsistent data structs."); }
        }

        /// <summary>
        /// Assigned only after CheckBoundary passes, so a failed construction never stores a
        /// handle; Dispose resets it to null.
        /// </summary>
        internal CFunctions.MetaDataHandle mMetaHandle = null;
        // meta data base has sole ownership of the data. It is released when freeing the structure
        public MetaObject()
        {
            // The handle struct is allocated on the managed side and filled by the native create
            // call; any exception from that step is rethrown, so the marker check and the
            // assignment below are skipped.
            CFunctions.MetaDataHandle newMetaHandle = new CFunctions.MetaDataHandle();
            try
            {
                Sdk.ThrowIfError(CFunctions.CsC_Meta_CreateMetaObject(newMetaHandle));
            }
            catch (Exception e)
            {
                throw e;
            }
            // Checking before assigning means a marker mismatch leaves mMetaHandle null.
            CheckBoundary(newMetaHandle.boundaryCheck);
            mMetaHandle = newMetaHandle;
        }


        // Object descriptor functions:

        public bool Dump()
        {
            // The native status is reduced to a bool: 0 gives true, and any other value gives
            // false.
            int result = CFunctions.CsC_MetaObject_Dump(this.mMetaHandle);

            if (result != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flag queries return the native bool directly, while the matching Set methods report
        /// success as a zero native status.
        /// </summary>
        public bool IsReadOnly()
        {
            return CFunctions.CsC_MetaObject_IsReandOnly(this.mMetaHandle);
        }
        public bool IsWritable()
        {
            return CFunctions.CsC_MetaObject_IsWritable(this.mMetaHandle);
        }
        public bool SetWritable(bool state)
        {
            int result = CFunctions.CsC_MetaObject_SetWritable(this.mMetaHandle, state);

            return result == 0;
        }
        public bool IsDisabled()
        {
            return CFunctions.CsC_MetaObject_IsDisabled(this.mMetaHandle);
        }
        public bool SetDisabled(bool state)
        {
            int result = CFunctions.CsC_MetaObject_SetDisabled(this.mMetaHandle, state);

            return result == 0;
        }
        public bool IsModifiable()
        {
            return CFunctions.CsC_MetaObject_IsModifiable(this.mMetaHandle);
        }
        /// <summary>
        /// The native result is an integer; any nonzero value counts as valid.
        /// </summary>
        public bool IsValid() { return CFunctions.CsC_MetaObject_IsValid(this.mMetaHandle) != 0; }
        /// <summary>
        /// Declares a parameterless GetType that hides object.GetType, so a call through a
        /// MetaObject-typed reference returns the native type code, while a call through an object
        /// reference still returns the CLR type.
        /// </summary>
        public UInt32 GetType() { return CFunctions.CsC_MetaObject_GetType(this.mMetaHandle); }
        public UInt32 GetCount() { return CFunctions.CsC_MetaObject_GetCount(this.mMetaHandle); }

        /// <summary>
        /// Scalar getters pass error to the native call as an out argument, so the value the caller
        /// passes in is never read and is replaced by whatever the native side writes.
        /// </summary>
        public Byte GetUByte(ref bool error) { return CFunctions.CsC_MetaObject_GetUByte(this.mMetaHandle, out error); }
        public UInt16 GetUWord(ref bool error) { return CFunctions.CsC_MetaObject_GetUWord(this.mMetaHandle, out error); }
        public UInt32 GetULong(ref bool error) { return CFunctions.CsC_MetaObject_GetULong(this.mMetaHandle, out error); }
        public SByte GetSByte(ref bool error) { return CFunctions.CsC_MetaObject_GetSByte(this.mMetaHandle, out error); }
        public Int16 GetSWord(ref bool error) { return CFunctions.CsC_MetaObject_GetSWord(this.mMetaHandle, out error); }
        public Int32 GetSLong(ref bool error) { return CFunctions.CsC_MetaObject_GetSLong(this.mMetaHandle, out error); }
        public float GetFloat(ref bool error) { return CFunctions.CsC_MetaObject_GetFloat(this.mMetaHandle, out error); }
        public double GetDouble(ref bool error) { return CFunctions.CsC_MetaObject_GetDouble(this.mMetaHandle, out error); }
        /// <summary>
        /// Here the native call fills nom and denom directly, and its integer status becomes the
        /// error flag; for example, status 0 gives error false, and any nonzero status gives true
        /// while the returned struct still holds whatever was written.
        /// </summary>
        public URational GetURational(ref bool error)
        {
            URational result = new URational();

            error = CFunctions.CsC_MetaObject_GetURational(this.mMetaHandle, out result.nom, out result.denom) != 0;

            return result;
        }
        public SRational GetSRational(ref bool error)
        {
            SRational result = new SRational();

            error = CFunctions.CsC_MetaObject_GetSRational(this.mMetaHandle, out result.nom, out result.denom) != 0;

            return result;
        }
        /// <summary>
        /// mUsesNativeMemory is set to kTrue before the call; afterwards mNativeReference0 and
        /// mNativeMemSize0 describe the buffer returned by the native layer. Failure yields an
        /// empty string, so callers can tell failure apart only through error.
        /// </summary>
        public String GetString(ref bool error)
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                error = (CFunctions.CsC_MetaObject_GetString(this.mMetaHandle, allocator) != 0);
                if (error)
                {
                    // Released here because the NativeMemoryRef below, whose callback would
                    // otherwise free this buffer, is never created on the error path.
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return "";
                }
                // The lambda frees mNativeReference0 when nativeBuffer is disposed; that happens
                // at the end of this using block, after the UTF-8 decode has already produced the
                // returned string.
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return Encoding.UTF8.GetString(nativeBuffer.ToArray());
                }
            }
        }

        /// <summary>
        /// Follows the same allocate, check, free-on-error and wrap sequence as GetString, but
        /// returns an empty array on error; the other array getters differ only in the native
        /// function and in the NativeMemoryRef conversion applied to the buffer.
        /// </summary>
        public Byte[] GetUBytes(ref bool error)
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                error = (CFunctions.CsC_MetaObject_GetUBytes(this.mMetaHandle, allocator) != 0);
                if (error)
                {
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return new Byte[0];
                }
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return nativeBuffer.ToArray();
                }
            }
        }
        /// <summary>
        /// Returns an empty UInt16 array on error; otherwise it leaves turning the native buffer
        /// into elements to NativeMemoryRef.ToUShortArray.
        /// </summary>
        public UInt16[] GetUWords(ref bool error)
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                error = (CFunctions.CsC_MetaObject_GetUWords(this.mMetaHandle, allocator) != 0);
                if (error)
                {
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return new UInt16[0];
                }
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return nativeBuffer.ToUShortArray();
                }
            }
        }
        /// <summary>
        /// Returns an empty UInt32 array on error and otherwise converts the buffer with
        /// ToULongArray.
        /// </summary>
        public UInt32[] GetULongs(ref bool error)
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                error = (CFunctions.CsC_MetaObject_GetULongs(this.mMetaHandle, allocator) != 0);
                if (error)
                {
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return new UInt32[0];
                }
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return nativeBuffer.ToULongArray();
                }
            }
        }
        /// <summary>
        /// Returns an empty SByte array on error and otherwise converts the buffer with
        /// ToSByteArray.
        /// </summary>
        public SByte[] GetSBytes(ref bool error)
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                error = (CFunctions.CsC_MetaObject_GetSBytes(this.mMetaHandle, allocator) != 0);
                if (error)
                {
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return new SByte[0];
                }
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return nativeBuffer.ToSByteArray();
                }
            }
        }
        /// <summary>
        /// Returns an empty Int16 array on error and otherwise converts the buffer with
        /// ToSShortArray.
        /// </summary>
        public Int16[] GetSWords(ref bool error)
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                error = (CFunctions.CsC_MetaObject_GetSWords(this.mMetaHandle, allocator) != 0);
                if (error)
                {
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return new Int16[0];
                }
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return nativeBuffer.ToSShortArray();
                }
            }
        }
        /// <summary>
        /// Returns an empty Int32 array on error and otherwise converts the buffer with
        /// ToSLongArray.
        /// </summary>
        public Int32[] GetSLongs(ref bool error)
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                error = (CFunctions.CsC_MetaObject_GetSLongs(this.mMetaHandle, allocator) != 0);
                if (error)
                {
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return new Int32[0];
                }
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return nativeBuffer.ToSLongArray();
                }
            }
        }
        /// <summary>
        /// Returns an empty float array on error and otherwise converts the buffer with
        /// ToFloatArray.
        /// </summary>
        public float[] GetFloats(ref bool error)
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                error = (CFunctions.CsC_MetaObject_GetFloats(this.mMetaHandle, allocator) != 0);
                if (error)
                {
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return new float[0];
                }
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return nativeBuffer.ToFloatArray();
                }
            }
        }
        public double[] GetDoubles(ref bool error)
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                error = (CFunctions.CsC_MetaObject_GetDoubles(this.mMetaHandle, allocator) != 0);
                if (error)
                {
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return new double[0];
                }
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return nativeBuffer.ToDoubleArray();
                }
            }
        }

        /// <summary>
        /// Each scalar setter maps a native status of 0 to true and any other status to false.
        /// </summary>
        public bool SetUByte(Byte value) { return CFunctions.CsC_MetaObject_SetUByte(this.mMetaHandle, value) == 0; }
        public bool SetUWord(UInt16 value) { return CFunctions.CsC_MetaObject_SetUWord(this.mMetaHandle, value) == 0; }
        /// <summary>
        /// Unlike the other setters, SetULong returns the raw native status, so callers compare it
        /// with 0 themselves.
        /// </summary>
        public int SetULong(UInt32 value) { return CFunctions.CsC_MetaObject_SetULong(this.mMetaHandle, value); }
        public bool SetSByte(SByte value) { return CFunctions.CsC_MetaObject_SetSByte(this.mMetaHandle, value) == 0; }
        public bool SetSWord(Int16 value) { return CFunctions.CsC_MetaObject_SetSWord(this.mMetaHandle, value) == 0; }
        public bool SetSLong(Int32 value) { return CFunctions.CsC_MetaObject_SetSLong(this.mMetaHandle, value) == 0; }
        public bool SetFloat(float value) { return CFunctions.CsC_MetaObject_SetFloat(this.mMetaHandle, value) == 0; }
        public bool SetDouble(double value) { return CFunctions.CsC_MetaObject_SetDouble(this.mMetaHandle, value) == 0; }

        /// <summary>
        /// The managed string goes straight to the native call; how it is marshalled is decided by
        /// the CFunctions declaration.
        /// </summary>
        public bool SetString(String buffer) { return CFunctions.CsC_MetaObject_SetString(this.mMetaHandle, buffer) == 0; }
        /// <summary>
        /// The rational's nom and denom are passed as two separate arguments rather than as a
        /// struct.
        /// </summary>
        public bool SetURational(URational value) { return CFunctions.CsC_MetaObject_SetURational(this.mMetaHandle, value.nom, value.denom) == 0; }
        public bool SetSRational(SRational value) { return CFunctions.CsC_MetaObject_SetSRational(this.mMetaHandle, value.nom, value.denom) == 0; }
        /// <summary>
        /// Array setters pass the array and its Length as an element count, so three UInt16 values
        /// pass 3, not 6 bytes. A null array throws NullReferenceException at values.Length before
        /// any native call.
        /// </summary>
        public bool SetUBytes(Byte[] values) { return CFunctions.CsC_MetaObject_SetUBytes(this.mMetaHandle, values, values.Length) == 0; }
        public bool SetUWords(UInt16[] values) { return CFunctions.CsC_MetaObject_SetUWords(this.mMetaHandle, values, values.Length) == 0; }
        public bool SetULongs(UInt32[] values) { return CFunctions.CsC_MetaObject_SetULongs(this.mMetaHandle, values, values.Length) == 0; }
        public bool SetSBytes(SByte[] values) { return CFunctions.CsC_MetaObject_SetSBytes(this.mMetaHandle, values, values.Length) == 0; }
        public bool SetSWords(Int16[] values) { return CFunctions.CsC_MetaObject_SetSWords(this.mMetaHandle, values, values.Length) == 0; }
        public bool SetSLongs(Int32[] values) { return CFunctions.CsC_MetaObject_SetSLongs(this.mMetaHandle, values, values.Length) == 0; }
        public bool SetFloats(float[] values) { return CFunctions.CsC_MetaObject_SetFloats(this.mMetaHandle, values, values.Length) == 0; }
        public bool SetDoubles(Double[] values) { return CFunctions.CsC_MetaObject_SetDoubles(this.mMetaHandle, values, values.Length) == 0; }

        /// <summary>
        /// The finalizer path runs the same cleanup as Dispose; here that only clears the field and
        /// frees the GCHandle.
        /// </summary>
        ~MetaObject()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            // Supress finalization of this return object implementing the IDisposable
            // interface so that the garbage collector doesn't need
            // to call the destructor/finalizer as well
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so explicit disposal and finalization behave the
        /// same. A second call finds the handle already null and the GCHandle not allocated, and
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.mMetaHandle != null)
            {
                // We don't do anything with the meta handle, since the handle owner is e.g. the image or perhaps the parent MetaDataIterator.
                // The allocated memory will be freed upon garbage collection
                this.mMetaHandle = null;
            }

            if (this.mGcHandle.IsAllocated)
            {
                this.mGcHandle.Free();
            }
        }
    };
    /// <summary>
    /// Iterates metadata entries through a handle that starts empty and is filled when
    /// MetaListIterator.GetMetaDataIterator passes it to CsC_Meta_CreateMetaDataIterator. Its
    /// constructor makes no native call and checks no marker.
    /// </summary>
    public class MetaDataIterator : IDisposable
    {
        // GCHandle and abi marker for NativeMemoryRef
        // This is needed because the NativeMemoryRef class cant reference this class to avoid recursion
        internal GCHandle mGcHandle;
        private void CheckBoundary(UInt32 value)
        {
            if (value != 0xFACEC0DEu) { throw new AbiBoundaryInconsistencyException("The bridging to C layer yielded inconsistent data structs."); }
        }

        internal CFunctions.MetaDataHandle mMetaHandle = null;
        // meta data base has sole ownership of the data. It is released when freeing the structure
        public MetaDataIterator()
        {
            // Only the managed handle struct is allocated here; the native side fills it later
            // through the parent's create call.
            mMetaHandle = new CFunctions.MetaDataHandle();
        }

        public void Begin()
        {
            CFunctions.CsC_Meta_MetaDataIterator_Begin(mMetaHandle);
        }

        public bool IsLast()
        {
            // Any nonzero native result means true.
            return CFunctions.CsC_Meta_MetaDataIterator_IsLast(mMetaHandle) != 0;
        }

        /// <summary>
        /// Buffer handling matches MetaObject.GetString, but with no error parameter; a native
        /// failure shows up only as an empty returned string.
        /// </summary>
        public String GetName()
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                bool error = CFunctions.CsC_Meta_MetaDataIterator_GetName(mMetaHandle, allocator) != 0;
                if (error)
                {
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return "";
                }
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return Encoding.UTF8.GetString(nativeBuffer.ToArray());
                }
            }

        }

        public MetaObject GetObject()
        {
            // The new MetaObject runs its own native create and marker check first; the native
            // iterator then writes into that same handle. The status of that second call is not
            // returned.
            MetaObject obj = new MetaObject();
            CFunctions.CsC_Meta_MetaDataIterator_GetObject(mMetaHandle, obj.mMetaHandle);
            return obj;
        }

        public void Next()
        {
            CFunctions.CsC_Meta_MetaDataIterator_Next(mMetaHandle);
        }

        ~MetaDataIterator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            // Supress finalization of this return object implementing the IDisposable
            // interface so that the garbage collector doesn't need
            // to call the destructor/finalizer as well
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unlike MetaObject, this class deletes its native iterator with
        /// CsC_Meta_MetaDataIterator_Delete before clearing the field, so each iterator instance
        /// must be disposed for its native side to be released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.mMetaHandle != null)
            {
                CFunctions.CsC_Meta_MetaDataIterator_Delete(this.mMetaHandle);

                this.mMetaHandle = null;
            }

            if (this.mGcHandle.IsAllocated)
            {
                this.mGcHandle.Free();
            }
        }
    };
    /// <summary>
    /// Navigates the list level of the metadata tree. It creates child iterators by passing its own
    /// handle and a new iterator's empty handle to a native create call.
    /// </summary>
    public class MetaListIterator : IDisposable
    {
        // GCHandle and abi marker for NativeMemoryRef
        // This is needed because the NativeMemoryRef class cant reference this class to avoid recursion
        internal GCHandle mGcHandle;
        private void CheckBoundary(UInt32 value)
        {
            if (value != 0xFACEC0DEu) { throw new AbiBoundaryInconsistencyException("The bridging to C layer yielded inconsistent data structs."); }
        }

        internal CFunctions.MetaDataHandle mMetaHandle = null;
        // meta data base has sole ownership of the data. It is released when freeing the structure
        public MetaListIterator()
        {
            mMetaHandle = new CFunctions.MetaDataHandle();
        }

        public void Begin()
        {
            CFunctions.CsC_Meta_MetaListIterator_Begin(mMetaHandle);
        }

        public bool IsLast()
        {
            // Any nonzero native result means true.
            return CFunctions.CsC_Meta_MetaListIterator_IsLast(mMetaHandle) != 0;
        }

        /// <summary>
        /// Buffer handling matches MetaObject.GetString; a native failure returns an empty string
        /// with no separate error flag.
        /// </summary>
        public String GetName()
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                allocator.mUsesNativeMemory = CFunctions.kTrue;
                bool error = CFunctions.CsC_Meta_MetaListIterator_GetName(mMetaHandle, allocator) != 0;
                if (error)
                {
                    CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
                    return "";
                }
                using (NativeMemoryRef nativeBuffer = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0,
                    () => CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0)))
                {
                    return Encoding.UTF8.GetString(nativeBuffer.ToArray());
                }
            }
        }

        public void Next()
        {
            CFunctions.CsC_Meta_MetaListIterator_Next(mMetaHandle);
        }

        public MetaListIterator GetListIterator()
        {
            // The child gets its own native iterator, which its own Dispose deletes; disposing
            // this iterator does not dispose children created here.
            MetaListIterator newIterator = new MetaListIterator();
            CFunctions.CsC_Meta_CreateMetaListIterator(mMetaHandle, newIterator.mMetaHandle);
            return newIterator;
        }

        public MetaDataIterator GetMetaDataIterator()
        {
            // The returned MetaDataIterator is filled from this iterator's handle, and the caller
            // disposes it separately.
            MetaDataIterator newIterator = new MetaDataIterator();
            CFunctions.CsC_Meta_CreateMetaDataIterator(mMetaHandle, newIterator.mMetaHandle);
            return newIterator;
        }

        ~MetaListIterator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            // Supress finalization of this return object implementing the IDisposable
            // interface so that the garbage collector doesn't need
            // to call the destructor/finalizer as well
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deletes the native list iterator before clearing the field; later calls on this instance
        /// then pass a null handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.mMetaHandle != null)
            {
                CFunctions.CsC_Meta_MetaListIterator_Delete(this.mMetaHandle);

                this.mMetaHandle = null;
            }

            if (this.mGcHandle.IsAllocated)
            {
                this.mGcHandle.Free();
            }
        }
    };

    /// <summary>
    /// The root of the metadata tree for one RawImage. Objects and iterators are obtained from it
    /// by path or by traversal, and its Dispose releases the native database.
    /// </summary>
    public class MetaDataBase : IDisposable
    {
        // GCHandle and abi marker for NativeMemoryRef
        // This is needed because the NativeMemoryRef class cant reference this class to avoid recursion
        internal GCHandle mGcHandle;
        private void CheckBoundary(UInt32 value)
        {
            if (value != 0xFACEC0DEu) { throw new AbiBoundaryInconsistencyException("The bridging to C layer yielded inconsistent data structs."); }
        }
        internal CFunctions.MetaDataHandle mMetaHandle = null;


        /// <summary>
        /// A null image throws NullReferenceException at image.mImageHandle before any native call.
        /// </summary>
        public MetaDataBase(RawImage image)
        {
            CFunctions.MetaDataHandle newMetaHandle = new CFunctions.MetaDataHandle();
            try
            {
                Sdk.ThrowIfError(CFunctions.CsC_Meta_CreateMetaDataBase(newMetaHandle, image.mImageHandle));
            }
            catch (Exception e)
            {
                throw e;
            }

            // The marker is checked before assignment, so a mismatch leaves mMetaHandle null and
            // the exception propagates out of the constructor.
            CheckBoundary(newMetaHandle.boundaryCheck);
            mMetaHandle = newMetaHandle;
        }

        public MetaObject GetObject(String path)
        {
            // The native lookup writes into the new MetaObject's handle, and its status is not
            // returned; Exist is the member that reports whether a path is present.
            MetaObject obj = new MetaObject();
            CFunctions.CsC_Meta_GetObject(mMetaHandle, obj.mMetaHandle, path);

            return obj;
        }

        public MetaObject CreateObject(string path)
        {
            // Built the same way as GetObject, but it calls the native create function for path;
            // that call's status is also not returned.
            MetaObject obj = new MetaObject();
            CFunctions.CsC_Meta_CreateObject(mMetaHandle, obj.mMetaHandle, path);

            return obj;
        }

        public bool Exist(String path)
        {
            // Any nonzero native result means the path exists.
            return CFunctions.CsC_Meta_Exist(mMetaHandle, path) != 0;
        }

        // xmp specific functions:
        public bool CreateXmpNamespace(String name, String url)
        {
            // Passes the name and url pair to the native layer and returns true when it reports 0.
            return CFunctions.CsC_Meta_CreateXmpNamespace(mMetaHandle, name, url) == 0;
        }

        public MetaListIterator GetIterator()
        {
            // The returned iterator owns a native iterator that it deletes in its own Dispose,
            // independently of ReleaseMetaDataBase here.
            MetaListIterator iterator = new MetaListIterator();
            CFunctions.CsC_Meta_GetIterator(mMetaHandle, iterator.mMetaHandle);

            return iterator;
        }

        public void Dump()
        {
            CFunctions.CsC_Meta_Dump(mMetaHandle);
        }

        ~MetaDataBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            // Supress finalization of this return object implementing the IDisposable
            // interface so that the garbage collector doesn't need
            // to call the destructor/finalizer as well
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the native database with CsC_Meta_ReleaseMetaDataBase once, and guards with the
        /// null check so a repeated Dispose or a later finalizer does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.mMetaHandle != null)
            {
                CFunctions.CsC_Meta_ReleaseMetaDataBase(this.mMetaHandle);

                this.mMetaHandle = null;
            }

            if (this.mGcHandle.IsAllocated)
            {
                this.mGcHandle.Free();
            }
        }
    };
}
