using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace OBNELIN.Marker.RtcPlugin
{
	/// <summary>
	/// A simple list. Actions are later converted to listXXX of rtc.
	/// </summary>
	internal sealed class ListTree
	{
		private readonly List<Action> _startActions = new List<Action>();
		private readonly List<Action> _finalActions = new List<Action>();
		private List<ListTree> _childLists;

		public Guid Id { get; private set; } = Guid.NewGuid();

		/// <summary>
		/// Executes this level and children.
		/// </summary>
		public void Execute()
		{
			// Order is fixed: start actions, then every child depth first, then final actions. A
			// parent's final actions therefore close around all of its children.
			_startActions.ForEach(Elem => Elem.Invoke());
			_childLists?.ForEach(Child => Child.Execute());
			_finalActions.ForEach(Elem => Elem.Invoke());
		}

		/// <summary>
		/// Adds an action to be executed at the start of this list.
		/// </summary>
		/// <param name="act"></param>
		/// <returns></returns>
		public ListTree AddStartAction(Action act)
		{
			_startActions.Add(act);
			return this;
		}

		/// <summary>
		/// Adds an action to be executed after all children and this action list.
		/// </summary>
		/// <param name="act"></param>
		/// <returns></returns>
		public ListTree AddFinalAction(Action act)
		{
			_finalActions.Add(act);
			return this;
		}

		/// <summary>
		/// Adds a child list to this list.
		/// </summary>
		/// <returns></returns>
		public ListTree AddChild()
		{
			var ret = new ListTree();
			if (_childLists == null)
			{
				_childLists = new List<ListTree>();
			}

			_childLists.Add(ret);
			return ret;
		}

		public ListTree ClearAll()
		{
			_startActions.Clear();
			_finalActions.Clear();
			_childLists?.Clear();
			return this;
		}

		public ListTree GetChild(Guid id)
		{
			if (_childLists == null)
			{
				throw new ApplicationException("List has no children");
			}

			System.Diagnostics.Debug.Assert(_childLists.Exists((Elem => Elem.Id == id)));
			// In release builds a missing id gives no assert, and Find returns null.
			return _childLists.Find(Elem => Elem.Id == id);
		}

		public ListTree FindInTree(Guid nodeId)
		{
			// A node matches itself, so searching from the node that has the target id returns
			// that node.
			if (nodeId == Id)
			{
				// Itself is the target, special return code to tell it to the parent.
				return this;
			}

			if (_childLists == null)
				return null;

			// Check my children
			foreach (var ch in _childLists)
			{
				if (ch.Id == nodeId)
				{
					// Yes, child is the target, do not forget special return code.
					return ch;
				}
				else
				{
					// Recursive search thru the tree
					var ret = ch.FindInTree(nodeId);
					if (ret != null)
					{
						// Found
						return ret;
					}
				}
			}

			return null;
		}

		public bool RemoveList(Guid id)
		{
			if (Id == id)
			{
				// A node can only remove descendants; the root has to be removed by its owner.
				throw new ApplicationException("List can't remove itself");
			}

			if (_childLists == null)
				return false;

			// Remove my direct children if they match
			if (_childLists.RemoveAll(Entry => Entry.Id == id) > 0)
				return true;
			// Recursively try children if they have the child id
			return _childLists.Any(Elem => Elem.RemoveList(id));
		}
	}

	/// <summary>
	/// Manages lists: stores lists, loads them.
	/// </summary>
	internal sealed class ListManager : IDisposable
	{
		/// <summary>
		/// Holds information about a loaded RTC list.
		/// </summary>
		private struct ListInfo
		{
			public int SubId;
			public Guid ListId;
			public uint StartPointerOnRTC;
			public bool WasReleased;
		}

		/// <summary>
		/// Each loaded list is taken to use this many entries past its start pointer when free
		/// space is sought.
		/// </summary>
		private const uint LIST_GAP_SIZE = 2;

		private IRTC _rtcInst_;
		private readonly ConcurrentDictionary<Guid, ListTree> _preparedListsMap_ = new ConcurrentDictionary<Guid, ListTree>();

		/// <summary>
		/// A map from sub id to list information of all loaded lists
		/// </summary>
		private readonly Dictionary<int, ListInfo> _subProgrammMap_ = new Dictionary<int, ListInfo>();

		public ListManager( IRTC rtcInst )
		{
			_rtcInst_ = rtcInst;
			// The card list setup runs once, when the manager is created, before any subroutine is
			// loaded.
			_rtcInst_.configList(2000, 0);
			_rtcInst_.setStartList(ListNumber.List1);
		}

		public void Dispose()
		{
			_preparedListsMap_.Clear();
			_rtcInst_ = null;
		}

		/// <summary>
		/// Loads a list onto the RTC.
		/// </summary>
		/// <param name="id">The id of the list to load</param>
		/// <param name="subId"> Id the the associated sub routine</param>
		/// <param name="release">Set to true if list should be removed after loading. Else loaded list has to be cleared manually.</param>
		public void LoadListToRtc( Guid id, int subId, bool release )
		{
			lock (_subProgrammMap_)
			{
				// Send the "empty/clear list on the RTC that is currently loaded" information
				// until the next code is loaded onto the card.
				if (_subProgrammMap_.TryGetValue(subId, out var RTCList))
				{
					// A subroutine already on the card under this subId is cleared first, so the
					// old code cannot run while the new code is written.
					if (!RTCList.WasReleased)
						DoClearListOnRtc(ref RTCList);
				}

				RTCList.SubId = subId;
				RTCList.ListId = id;

				// GetList throws for an unknown id before anything is sent to the card, so a
				// failed lookup leaves the card untouched.
				var schedEntry = GetList(RTCList.ListId);

				// Get a suitable start position where we have enough size to write the new list
				RTCList.StartPointerOnRTC = FindSuitableStartPos();

				// Load list onto rtc
				_rtcInst_.loadSub((uint) subId);

				// Write program code
				schedEntry.Execute();
				_rtcInst_.listMgmtReturn();

				_rtcInst_.setInputPointer((uint) RTCList.StartPointerOnRTC);
				_rtcInst_.listMgmtSubCall((uint) subId);
				_rtcInst_.listMgmtSetEndOfList();

				RTCList.WasReleased = false;

				if (release)
				{
					RemoveList(id);
				}
				// The map is updated last, so the stored entry holds the new start pointer and
				// WasReleased false.
				_subProgrammMap_[subId] = RTCList;
			}
		}

		public void ReleaseListOnRtcIfNeeded( int subId )
		{
			lock (_subProgrammMap_)
			{
				if (!_subProgrammMap_.TryGetValue(subId, out var RTCList))
				{
					throw new ApplicationException( $"List id {subId} to be released not found!" );
				}

				if (!RTCList.WasReleased)
				{
					DoClearListOnRtc(ref RTCList);
				}

				_subProgrammMap_[subId] = RTCList;
			}
		}

		private void DoClearListOnRtc( ref ListInfo RtcList )
		{
			// Load list onto rtc
			_rtcInst_.loadSub(( uint ) RtcList.SubId);

			// Write program code
			_rtcInst_.listMgmtReturn();

			// GetStartPos reads the map, so this pointer is the stored one and not the start
			// pointer in RtcList.
			_rtcInst_.setInputPointer(GetStartPos(RtcList.SubId));
			_rtcInst_.listMgmtSetEndOfList();

			RtcList.WasReleased = true;
		}

		public void ClearList( int subId )
		{
			lock (_subProgrammMap_)
			{
				if (!_subProgrammMap_.TryGetValue(subId, out var RTCList))
					// index not found, nothing to do.
					return;

				if (!RTCList.WasReleased)
				{
					DoClearListOnRtc(ref RTCList);
				}

				// The entry is removed from the map only after the card has been cleared.
				_subProgrammMap_.Remove(subId);
				// List is released, can be removed
				RemoveList(RTCList.ListId);
			}
		}

		public Guid GetIdForListId( int subId )
		{
			lock (_subProgrammMap_)
			{
				// If index not found, exception is fine
				if (!_subProgrammMap_.TryGetValue(subId, out var RTCList))
					throw new ApplicationException( $"List ID {subId} not found!" );
				return RTCList.ListId;
			}
		}

		public uint GetStartPos( int subId )
		{
			lock (_subProgrammMap_)
			{
				// If index not found, exception is fine
				if (!_subProgrammMap_.TryGetValue(subId, out var RTCList))
					throw new ApplicationException( $"List ID {subId} not found!" );

				return RTCList.StartPointerOnRTC;
			}
		}

		public ListTree GetList( Guid id )
		{
			// First search for top level lists
			if (_preparedListsMap_.TryGetValue(id, out var ret))
			{
				return ret;
			}

			// If list has a ParentId search the tree for all lists.
			foreach (var pair in _preparedListsMap_)
			{
				// Lists that are not top level are found by a depth-first search through every
				// root.
				ret = pair.Value.FindInTree(id);
				if (ret != null)
				{
					// found
					return ret;
				}
			}

			throw new ApplicationException( $"List with id {id} not found!" );
		}

		/// <summary>
		/// Adds a new list in the tree.
		/// </summary>
		/// <param name="ParentId"> If ParentId == null a new top level list is created. Otherwise search for a parent list and add as a child
		/// list. If parent not found, an error is issued.
		/// </param>
		/// <returns>The newly created list</returns>
		public ListTree AddList(Guid? ParentId = null)
		{
			if (ParentId != null)
				return GetList(ParentId.Value).AddChild();
			else
			{
				var ret = new ListTree();
				if (!_preparedListsMap_.TryAdd(ret.Id, ret))
					throw new ApplicationException("Could not add list as root");
				return ret;
			}
		}

		public void RemoveList( Guid id )
		{
			// First try top level lists, then try to remove the id from children
			if (!_preparedListsMap_.TryRemove(id, out _))
			{
				// Recursively try children if they have the child id
				foreach (var elem in _preparedListsMap_)
				{
					if (elem.Value.RemoveList(id))
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Releases all loaded lists on the Rtc and removes all lists.
		/// </summary>
		public void ReleaseAll()
		{
			lock (_subProgrammMap_)
			{
				// The keys are copied first, because releasing writes back into the map while it
				// is being walked.
				foreach (var subId in _subProgrammMap_.Keys.ToList())
				{
					ReleaseListOnRtcIfNeeded(subId);
				}

				_preparedListsMap_.Clear();
				_subProgrammMap_.Clear();
			}
		}

		uint FindSuitableStartPos()
		{
			// A worked example: lists at 0 and 2 push ptr to 2 and then 4; a list at 10 leaves a
			// gap, so 4 is returned.
			uint ptr = 0;

			// Copy lists
			var lists = _subProgrammMap_.Values.ToList();
			// sort on list start, ascending
			lists.Sort( ( A, B ) => A.StartPointerOnRTC.CompareTo( B.StartPointerOnRTC ) );
			// Now search in lists. Go to the end of every list if there is enough space until
			// a suitable "hole" is found.
			foreach (var l in lists)
			{
				// If start of next list too close jump to end of list
				if (l.StartPointerOnRTC < ptr + LIST_GAP_SIZE)
				{
					ptr = l.StartPointerOnRTC + LIST_GAP_SIZE;
				}
				else
				{
					// Gap found.
					break;
				}
			}

			return ptr;
		}
	}
}
