/*
 * Presents a native vector of ScanSystem as a managed collection that forwards each list operation
 * to RtcServicePINVOKE through the held handle. Most calls then check
 * RtcServicePINVOKE.SWIGPendingException and rethrow what the native side recorded. The nested
 * ScanSystemVectorEnumerator walks the vector by index through the indexer and ends early once the
 * live Count no longer matches the Count taken at its creation. Vectors made by the public
 * constructors, GetRange or Repeat own their native storage and delete it on Dispose or
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// List-like wrapper over a native vector of ScanSystem. The copies hand out wrappers that own
/// their pointers; the indexer hands out wrappers that borrow them from the vector.
/// </summary>
public class ScanSystemVector : IDisposable, IEnumerable, IEnumerable<ScanSystem> {
  /// <summary>
  /// HandleRef keeps this wrapper reachable during each native call that receives swigCPtr, so the
  /// finalizer cannot delete the vector mid-call.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// Decides whether Dispose deletes the native vector. It is set false just before the delete, so
  /// the delete happens at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal ScanSystemVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null vector maps to a zero handle, so AddRange(null), SetRange(i, null) or the copy
  /// constructor with null reach native code as null pointers.
  /// </summary>
  internal static HandleRef getCPtr(ScanSystemVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ScanSystemVector() {
    // Finalizer path, covering a wrapper that was never disposed explicitly.
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock plus the zero-handle test make a second Dispose do nothing. A non-owning wrapper is
    // detached without deleting.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_ScanSystemVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Builds an empty owned vector, then appends each item. A non-ScanSystem item makes the foreach
  /// cast throw InvalidCastException after the earlier items were appended.
  /// </summary>
  public ScanSystemVector(IEnumerable c) : this() {
    if (c == null)
      throw new ArgumentNullException("c");
    foreach (ScanSystem element in c) {
      this.Add(element);
    }
  }

  /// <summary>
  /// Typed overload of the loop above, so no runtime cast can fail.
  /// </summary>
  public ScanSystemVector(IEnumerable<ScanSystem> c) : this() {
    if (c == null)
      throw new ArgumentNullException("c");
    foreach (ScanSystem element in c) {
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

  public ScanSystem this[int index]  {
    get {
      // Every read goes to native code; nothing is cached on the managed side.
      return getitem(index);
    }
    set {
      // Replacement is passed by handle, so a null value sends a zero handle.
      setitem(index, value);
    }
  }

  public int Capacity {
    get {
      return (int)capacity();
    }
    set {
      // The value and the unsigned size are compared as long values. For example, with size 4, a
      // value of 4 passes and 3 throws, and any negative value throws.
      if (value < size())
        throw new ArgumentOutOfRangeException("Capacity");
      reserve((uint)value);
    }
  }

  public int Count {
    get {
      // Native size is uint and is cast to int here.
      return (int)size();
    }
  }

  public bool IsSynchronized {
    get {
      return false;
    }
  }
  public void CopyTo(ScanSystem[] array)
  {
    CopyTo(0, array, 0, this.Count);
  }

  public void CopyTo(ScanSystem[] array, int arrayIndex)
  {
    // Copies the whole vector starting at arrayIndex. For example, Count 3 with arrayIndex 2 needs
    // an array Length of at least 5.
    CopyTo(0, array, arrayIndex, this.Count);
  }

  public void CopyTo(int index, ScanSystem[] array, int arrayIndex, int count)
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
    // Both ranges are validated before the loop, so a call that fails here leaves the array
    // untouched. For example, index 1 and count 2 with Count 3 end at 3 and pass.
    if (index+count > this.Count || arrayIndex+count > array.Length)
      throw new ArgumentException("Number of elements to copy is too large.");
    // Elements are fetched one by one. A native error on item i throws after the slots before it
    // have been filled.
    for (int i=0; i<count; i++)
      array.SetValue(getitemcopy(index+i), arrayIndex+i);
  }

  public ScanSystem[] ToArray() {
    // An empty vector yields a zero-length array.
    ScanSystem[] array = new ScanSystem[this.Count];
    this.CopyTo(array);
    return array;
  }

  IEnumerator<ScanSystem> IEnumerable<ScanSystem>.GetEnumerator() {
    return new ScanSystemVectorEnumerator(this);
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return new ScanSystemVectorEnumerator(this);
  }

  /// <summary>
  /// foreach binds to this public method and gets the typed enumerator without interface dispatch.
  /// </summary>
  public ScanSystemVectorEnumerator GetEnumerator() {
    return new ScanSystemVectorEnumerator(this);
  }

  // Type-safe enumerator
  /// Note that the IEnumerator documentation requires an InvalidOperationException to be thrown
  /// whenever the collection is modified. This has been done for changes in the size of the
  /// collection but not when one of the elements of the collection is modified as it is a bit
  /// tricky to detect unmanaged code that modifies the collection under our feet.
  public sealed class ScanSystemVectorEnumerator : System.Collections.IEnumerator, IEnumerator<ScanSystem>, System.IDisposable {
    /// <summary>
    /// currentSize is the Count snapshot used to detect size changes. currentIndex of -1 marks not
    /// started, and currentObject becomes null after a failed move.
    /// </summary>
    private ScanSystemVector collectionRef;
    private int currentIndex;
    private object currentObject;
    private int currentSize;

    public ScanSystemVectorEnumerator(ScanSystemVector collection) {
      collectionRef = collection;
      currentIndex = -1;
      currentObject = null;
      currentSize = collectionRef.Count;
    }

    // Type-safe iterator Current
    public ScanSystem Current {
      get {
        // The order matters: not started is reported first, then past the snapshot end, then a
        // null currentObject left by a failed move.
        if (currentIndex == -1)
          throw new InvalidOperationException("Enumeration not started.");
        if (currentIndex > currentSize - 1)
          throw new InvalidOperationException("Enumeration finished.");
        if (currentObject == null)
          throw new InvalidOperationException("Collection modified.");
        return (ScanSystem)currentObject;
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
      // For example, with a snapshot of 3, a RemoveAt during the loop drops Count to 2, so the
      // next call returns false even when index 1 would still exist.
      bool moveOkay = (currentIndex+1 < size) && (size == currentSize);
      if (moveOkay) {
        currentIndex++;
        currentObject = collectionRef[currentIndex];
      } else {
        currentObject = null;
      }
      return moveOkay;
    }

    // Type-unsafe IEnumerator.Reset
    public void Reset() {
      // Position is cleared first, so the enumerator is reset even when the size test below
      // throws.
      currentIndex = -1;
      currentObject = null;
      if (collectionRef.Count != currentSize) {
        throw new InvalidOperationException("Collection modified.");
      }
    }

    /// <summary>
    /// Clears only the position; the collection reference and snapshot stay.
    /// </summary>
    public void Dispose() {
        currentIndex = -1;
        currentObject = null;
    }
  }

  public void Clear() {
    RtcServicePINVOKE.ScanSystemVector_Clear(swigCPtr);
  }

  public void Add(ScanSystem x) {
    // The element is passed by its handle, so null sends a zero handle.
    RtcServicePINVOKE.ScanSystemVector_Add(swigCPtr, ScanSystem.getCPtr(x));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  private uint size() {
    uint ret = RtcServicePINVOKE.ScanSystemVector_size(swigCPtr);
    return ret;
  }

  private uint capacity() {
    uint ret = RtcServicePINVOKE.ScanSystemVector_capacity(swigCPtr);
    return ret;
  }

  private void reserve(uint n) {
    RtcServicePINVOKE.ScanSystemVector_reserve(swigCPtr, n);
  }

  /// <summary>
  /// Creates an empty owned vector, which both collection constructors start from.
  /// </summary>
  public ScanSystemVector() : this(RtcServicePINVOKE.new_ScanSystemVector__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies other into a new native vector owned by this wrapper.
  /// </summary>
  public ScanSystemVector(ScanSystemVector other) : this(RtcServicePINVOKE.new_ScanSystemVector__SWIG_1(ScanSystemVector.getCPtr(other)), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Any error the native constructor records is thrown after the owning wrapper exists.
  /// </summary>
  public ScanSystemVector(int capacity) : this(RtcServicePINVOKE.new_ScanSystemVector__SWIG_2(capacity), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  private ScanSystem getitemcopy(int index) {
    IntPtr cPtr = RtcServicePINVOKE.ScanSystemVector_getitemcopy(swigCPtr, index);
    // The wrapper owns the copied pointer. A zero pointer from the native side puts null into the result.
    ScanSystem ret = (cPtr == IntPtr.Zero) ? null : new ScanSystem(cPtr, true);
    // This check runs after wrapping, so when it throws, the new owning wrapper is dropped and
    // left to the finalizer.
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private ScanSystem getitem(int index) {
    IntPtr cPtr = RtcServicePINVOKE.ScanSystemVector_getitem(swigCPtr, index);
    // The wrapper is built with cMemoryOwn false. Each indexer read gives a new wrapper that leaves
    // that pointer to the vector on disposal or finalization. A zero pointer yields null.
    ScanSystem ret = (cPtr == IntPtr.Zero) ? null : new ScanSystem(cPtr, false);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private void setitem(int index, ScanSystem val) {
    // The replacement element is passed by handle.
    RtcServicePINVOKE.ScanSystemVector_setitem(swigCPtr, index, ScanSystem.getCPtr(val));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public void AddRange(ScanSystemVector values) {
    RtcServicePINVOKE.ScanSystemVector_AddRange(swigCPtr, ScanSystemVector.getCPtr(values));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public ScanSystemVector GetRange(int index, int count) {
    IntPtr cPtr = RtcServicePINVOKE.ScanSystemVector_GetRange(swigCPtr, index, count);
    // A zero pointer gives null. Otherwise the caller receives an owning vector to dispose.
    ScanSystemVector ret = (cPtr == IntPtr.Zero) ? null : new ScanSystemVector(cPtr, true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Insert(int index, ScanSystem x) {
    RtcServicePINVOKE.ScanSystemVector_Insert(swigCPtr, index, ScanSystem.getCPtr(x));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public void InsertRange(int index, ScanSystemVector values) {
    RtcServicePINVOKE.ScanSystemVector_InsertRange(swigCPtr, index, ScanSystemVector.getCPtr(values));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveAt(int index) {
    RtcServicePINVOKE.ScanSystemVector_RemoveAt(swigCPtr, index);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveRange(int index, int count) {
    RtcServicePINVOKE.ScanSystemVector_RemoveRange(swigCPtr, index, count);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public static ScanSystemVector Repeat(ScanSystem value, int count) {
    // Static: native code builds a new vector from value's handle and count, and ownership passes
    // to the returned wrapper.
    IntPtr cPtr = RtcServicePINVOKE.ScanSystemVector_Repeat(ScanSystem.getCPtr(value), count);
    ScanSystemVector ret = (cPtr == IntPtr.Zero) ? null : new ScanSystemVector(cPtr, true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Reverse() {
    RtcServicePINVOKE.ScanSystemVector_Reverse__SWIG_0(swigCPtr);
  }

  public void Reverse(int index, int count) {
    // Index and count are checked natively, and a rejected pair is rethrown below.
    RtcServicePINVOKE.ScanSystemVector_Reverse__SWIG_1(swigCPtr, index, count);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public void SetRange(int index, ScanSystemVector values) {
    RtcServicePINVOKE.ScanSystemVector_SetRange(swigCPtr, index, ScanSystemVector.getCPtr(values));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

}
