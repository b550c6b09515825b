/*
 * Presents a native vector of ScanSystemInfo as a list-like managed collection. Growth, insertion,
 * removal, range and reversal work is forwarded to RtcServicePINVOKE on the held pointer, and the
 * pending-exception slot is checked after most of these calls. Reads come in two kinds: the
 * indexer and the enumerator go through getitem and get wrappers that borrow the element pointer,
 * while CopyTo and ToArray go through getitemcopy and get wrappers that own theirs. The nested
 * enumerator records Count at creation and stops once the live Count differs from it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

public class ScanSystemInfoVector : IDisposable, IEnumerable, IEnumerable<ScanSystemInfo> {
  private HandleRef swigCPtr;
  /// <summary>
  /// Cleared just before the native delete in Dispose, so repeated disposal deletes at most once.
  /// The public constructors, GetRange and Repeat all produce owning wrappers.
  /// </summary>
  protected bool swigCMemOwn;

  internal ScanSystemInfoVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null vector maps to a zero handle, so AddRange(null), InsertRange(i, null) or the copy
  /// constructor with null reach native code as null pointers.
  /// </summary>
  internal static HandleRef getCPtr(ScanSystemInfoVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ScanSystemInfoVector() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // The zero-handle test makes a second Dispose a no-op. The handle is zeroed even for a
      // non-owning wrapper.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_ScanSystemInfoVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Starts from an empty owned native vector and appends through Add. An element that is not a
  /// ScanSystemInfo fails the foreach cast with InvalidCastException after the earlier elements
  /// have already been appended.
  /// </summary>
  public ScanSystemInfoVector(IEnumerable c) : this() {
    if (c == null)
      throw new ArgumentNullException("c");
    foreach (ScanSystemInfo element in c) {
      this.Add(element);
    }
  }

  /// <summary>
  /// Same loop as the IEnumerable overload, but the element type is checked at compile time, so no
  /// cast can fail here.
  /// </summary>
  public ScanSystemInfoVector(IEnumerable<ScanSystemInfo> c) : this() {
    if (c == null)
      throw new ArgumentNullException("c");
    foreach (ScanSystemInfo element in c) {
      this.Add(element);
    }
  }

  public bool IsFixedSize {
    get {
      return false;
    }
  }

  public bool IsReadOnly {
    get {
      return false;
    }
  }

  public ScanSystemInfo this[int index]  {
    get {
      // Each read builds a new wrapper with ownership false, so disposing it leaves the element in
      // the vector. Two reads of one index give two distinct wrappers.
      return getitem(index);
    }
    set {
      // The value is passed by handle, so null crosses as a zero handle.
      setitem(index, value);
    }
  }

  public int Capacity {
    get {
      return (int)capacity();
    }
    set {
      // The int value is compared with the uint size as long values. A negative value is therefore
      // always below size and throws. For example, with size 3, a value of 2 throws and a value of
      // 3 reserves exactly the current size.
      if (value < size())
        throw new ArgumentOutOfRangeException("Capacity");
      // The check above guarantees value is non-negative, so the uint cast keeps it unchanged.
      reserve((uint)value);
    }
  }

  public int Count {
    get {
      // The native uint size is cast to int for the collection API.
      return (int)size();
    }
  }

  public bool IsSynchronized {
    get {
      return false;
    }
  }
  public void CopyTo(ScanSystemInfo[] array)
  {
    // Copies all elements into the array starting at slot 0, so the array needs at least Count
    // slots.
    CopyTo(0, array, 0, this.Count);
  }

  public void CopyTo(ScanSystemInfo[] array, int arrayIndex)
  {
    CopyTo(0, array, arrayIndex, this.Count);
  }

  public void CopyTo(int index, ScanSystemInfo[] array, int arrayIndex, int count)
  {
    if (array == null)
      throw new ArgumentNullException("array");
    if (index < 0)
      throw new ArgumentOutOfRangeException("index", "Value is less than zero");
    if (arrayIndex < 0)
      throw new ArgumentOutOfRangeException("arrayIndex", "Value is less than zero");
    if (count < 0)
      throw new ArgumentOutOfRangeException("count", "Value is less than zero");
    if (array.Rank > 1)
      throw new ArgumentException("Multi dimensional array.", "array");
    // All bounds are checked before anything is copied. For example, with Count 5, index 2 and
    // count 3 end at 5 and pass, while count 4 ends at 6 and throws. The array side is checked the
    // same way against Length.
    if (index+count > this.Count || arrayIndex+count > array.Length)
      throw new ArgumentException("Number of elements to copy is too large.");
    // Each slot receives an owning wrapper from getitemcopy, which deletes its own pointer when
    // disposed.
    for (int i=0; i<count; i++)
      array.SetValue(getitemcopy(index+i), arrayIndex+i);
  }

  public ScanSystemInfo[] ToArray() {
    // An empty vector gives a zero-length array, and CopyTo then copies nothing.
    ScanSystemInfo[] array = new ScanSystemInfo[this.Count];
    this.CopyTo(array);
    return array;
  }

  IEnumerator<ScanSystemInfo> IEnumerable<ScanSystemInfo>.GetEnumerator() {
    return new ScanSystemInfoVectorEnumerator(this);
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return new ScanSystemInfoVectorEnumerator(this);
  }

  /// <summary>
  /// foreach binds to this public method, so it receives the typed enumerator directly.
  /// </summary>
  public ScanSystemInfoVectorEnumerator GetEnumerator() {
    return new ScanSystemInfoVectorEnumerator(this);
  }

  // Type-safe enumerator
  /// Note that the IEnumerator documentation requires an InvalidOperationException to be thrown
  /// whenever the collection is modified. This has been done for changes in the size of the
  /// collection but not when one of the elements of the collection is modified as it is a bit
  /// tricky to detect unmanaged code that modifies the collection under our feet.
  public sealed class ScanSystemInfoVectorEnumerator : System.Collections.IEnumerator, IEnumerator<ScanSystemInfo>, System.IDisposable {
    /// <summary>
    /// collectionRef is the live vector and currentSize is its Count at creation. currentIndex of
    /// -1 means not started, and currentObject holds the last element read, or null after a failed
    /// move.
    /// </summary>
    private ScanSystemInfoVector collectionRef;
    private int currentIndex;
    private object currentObject;
    private int currentSize;

    public ScanSystemInfoVectorEnumerator(ScanSystemInfoVector collection) {
      collectionRef = collection;
      currentIndex = -1;
      currentObject = null;
      currentSize = collectionRef.Count;
    }

    // Type-safe iterator Current
    public ScanSystemInfo Current {
      get {
        // The checks run in order: not started, past the snapshot end, then a null currentObject,
        // which MoveNext leaves after any failed move.
        if (currentIndex == -1)
          throw new InvalidOperationException("Enumeration not started.");
        if (currentIndex > currentSize - 1)
          throw new InvalidOperationException("Enumeration finished.");
        if (currentObject == null)
          throw new InvalidOperationException("Collection modified.");
        return (ScanSystemInfo)currentObject;
      }
    }

    // Type-unsafe IEnumerator.Current
    object IEnumerator.Current {
      get {
        return Current;
      }
    }

    // Type-unsafe IEnumerator.MoveNext
    public bool MoveNext() {
      int size = collectionRef.Count;
      // A move needs both a next index below the live Count and a live Count equal to the
      // snapshot. For example, with a snapshot of 3, an Add during the loop makes Count 4, so the
      // next MoveNext returns false instead of reading on.
      bool moveOkay = (currentIndex+1 < size) && (size == currentSize);
      if (moveOkay) {
        currentIndex++;
        // Reads through the indexer, so Current is a borrowing wrapper.
        currentObject = collectionRef[currentIndex];
      } else {
        currentObject = null;
      }
      return moveOkay;
    }

    // Type-unsafe IEnumerator.Reset
    public void Reset() {
      currentIndex = -1;
      currentObject = null;
      // The position is cleared before the size test, so even when this throws the enumerator is
      // back in its not-started state.
      if (collectionRef.Count != currentSize) {
        throw new InvalidOperationException("Collection modified.");
      }
    }

    public void Dispose() {
        // Only the position is cleared. The collection reference and the snapshot are kept, and no
        // native resource is held here.
        currentIndex = -1;
        currentObject = null;
    }
  }

  public void Clear() {
    RtcServicePINVOKE.ScanSystemInfoVector_Clear(swigCPtr);
  }

  public void Add(ScanSystemInfo x) {
    // x is passed by handle, so a null x crosses as a zero handle.
    RtcServicePINVOKE.ScanSystemInfoVector_Add(swigCPtr, ScanSystemInfo.getCPtr(x));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// size, capacity and reserve are reached publicly only through Count and Capacity.
  /// </summary>
  private uint size() {
    uint ret = RtcServicePINVOKE.ScanSystemInfoVector_size(swigCPtr);
    return ret;
  }

  private uint capacity() {
    uint ret = RtcServicePINVOKE.ScanSystemInfoVector_capacity(swigCPtr);
    return ret;
  }

  private void reserve(uint n) {
    RtcServicePINVOKE.ScanSystemInfoVector_reserve(swigCPtr, n);
  }

  /// <summary>
  /// Creates an empty owned vector. Both collection constructors chain here before adding elements.
  /// </summary>
  public ScanSystemInfoVector() : this(RtcServicePINVOKE.new_ScanSystemInfoVector__SWIG_0(), true) {
  }

  /// <summary>
  /// Builds a new native vector from other and owns it.
  /// </summary>
  public ScanSystemInfoVector(ScanSystemInfoVector other) : this(RtcServicePINVOKE.new_ScanSystemInfoVector__SWIG_1(ScanSystemInfoVector.getCPtr(other)), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The capacity goes to the native constructor. Any error it reports is thrown after the wrapper
  /// has been built.
  /// </summary>
  public ScanSystemInfoVector(int capacity) : this(RtcServicePINVOKE.new_ScanSystemInfoVector__SWIG_2(capacity), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  private ScanSystemInfo getitemcopy(int index) {
    // Ownership true here is the only difference from getitem below.
    ScanSystemInfo ret = new ScanSystemInfo(RtcServicePINVOKE.ScanSystemInfoVector_getitemcopy(swigCPtr, index), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private ScanSystemInfo getitem(int index) {
    ScanSystemInfo ret = new ScanSystemInfo(RtcServicePINVOKE.ScanSystemInfoVector_getitem(swigCPtr, index), false);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private void setitem(int index, ScanSystemInfo val) {
    RtcServicePINVOKE.ScanSystemInfoVector_setitem(swigCPtr, index, ScanSystemInfo.getCPtr(val));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public void AddRange(ScanSystemInfoVector values) {
    RtcServicePINVOKE.ScanSystemInfoVector_AddRange(swigCPtr, ScanSystemInfoVector.getCPtr(values));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public ScanSystemInfoVector GetRange(int index, int count) {
    IntPtr cPtr = RtcServicePINVOKE.ScanSystemInfoVector_GetRange(swigCPtr, index, count);
    // A zero pointer gives null. Otherwise the returned vector owns its storage and is freed by
    // Dispose or by the finalizer.
    ScanSystemInfoVector ret = (cPtr == IntPtr.Zero) ? null : new ScanSystemInfoVector(cPtr, true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Insert(int index, ScanSystemInfo x) {
    RtcServicePINVOKE.ScanSystemInfoVector_Insert(swigCPtr, index, ScanSystemInfo.getCPtr(x));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public void InsertRange(int index, ScanSystemInfoVector values) {
    RtcServicePINVOKE.ScanSystemInfoVector_InsertRange(swigCPtr, index, ScanSystemInfoVector.getCPtr(values));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveAt(int index) {
    RtcServicePINVOKE.ScanSystemInfoVector_RemoveAt(swigCPtr, index);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveRange(int index, int count) {
    RtcServicePINVOKE.ScanSystemInfoVector_RemoveRange(swigCPtr, index, count);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public static ScanSystemInfoVector Repeat(ScanSystemInfo value, int count) {
    // Static, so no instance pointer is involved. Native code builds a new vector from value's
    // handle and count.
    IntPtr cPtr = RtcServicePINVOKE.ScanSystemInfoVector_Repeat(ScanSystemInfo.getCPtr(value), count);
    ScanSystemInfoVector ret = (cPtr == IntPtr.Zero) ? null : new ScanSystemInfoVector(cPtr, true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Reverse() {
    RtcServicePINVOKE.ScanSystemInfoVector_Reverse__SWIG_0(swigCPtr);
  }

  public void Reverse(int index, int count) {
    RtcServicePINVOKE.ScanSystemInfoVector_Reverse__SWIG_1(swigCPtr, index, count);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public void SetRange(int index, ScanSystemInfoVector values) {
    RtcServicePINVOKE.ScanSystemInfoVector_SetRange(swigCPtr, index, ScanSystemInfoVector.getCPtr(values));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

}
