/*
 * Caches directory lookups made relative to one base object, keyed by SID and by distinguished
 * name. SIDs are resolved through the base object's GetObjectBySid. Groups are stored in an
 * ObjectMembers record whose Members list is either filled at once (AddObject) or left null until
 * GetGroupMembers first asks for it (AddGroup). The DN cache is separate and is filled only
 * through AddObjectByDN.
 */
using System;
using System.Collections.Generic;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.DirectoryServices
{
  /// <summary>
  /// Pairs a cached object with its nested members; a null Members means the members have not been
  /// loaded yet.
  /// </summary>
  public struct ObjectMembers
  {
    public ADObject Object;
    public Dictionary<string, ADObject> Members;

    public ObjectMembers(ADObject theGroup, Dictionary<string, ADObject> theMembers)
    {
      Object = theGroup;
      Members = theMembers;
    }

    public ObjectMembers(ADObject theGroup)
    {
      Object = theGroup;
      Members = null;
    }
  }

  public class ADSearchHelper
  {
    /// <summary>
    /// DN to object cache; it is read and written only through GetObjectByDN and AddObjectByDN.
    /// </summary>
    private Dictionary<string, ADObject> _DNObjects;
    /// <summary>
    /// Keyed by the SID read from the resolved object, not by the string the caller passed.
    /// </summary>
    private Dictionary<string, ObjectMembers> _SidObjects;
    private ADObject _BaseObject;

    public ADSearchHelper(ADObject theObject)
    {      
      if (theObject != null)
      {
        _BaseObject = theObject;
        _SidObjects = new Dictionary<string,ObjectMembers>();
        _DNObjects = new Dictionary<string, ADObject>();
      }
      else
      {
        // A null base object is rejected because every SID lookup goes through it.
        throw new ArgumentNullException();
      }
    }

    public ADGroup GetGroup(string theSID)
    {
      ADGroup lGroup = null;

      if (_SidObjects.ContainsKey(theSID))
      {
        ADObject lObj = _SidObjects[theSID].Object;

        // A cached SID that belongs to a non-group object gives null here, and AddGroup is not
        // retried.
        if (lObj is ADGroup)
        {
          lGroup = (ADGroup)lObj;
        }
      }
      else
      {
        lGroup = AddGroup(theSID);
      }

      return lGroup;
    }

    public ADObject GetObject(string theSID, ADCategory memberCategory = ADCategory.Unknown, int limit = 1000)
    {
      ADObject lObj = null;

      if (_SidObjects.ContainsKey(theSID))
      {
        lObj = _SidObjects[theSID].Object;
      }
      else
      {
        // Non-group objects that do not implement ISid are returned but not cached, so the next
        // call resolves them again.
        lObj = AddObject(theSID, memberCategory, limit);
      }

      return lObj;
    }

    public Dictionary<string, ADObject> GetGroupMembers(string theSID, ADCategory theCategory, string parentSID, int limit = 1000)
    {
      Log.Util.DebugFormat("SID_Count: {0} '{1}'.", _SidObjects.Count, theSID);

      if (_SidObjects.ContainsKey(theSID))
      {
        // Loads members lazily. For example, GetGroup(sid) caches the group with null Members, and
        // a later GetGroupMembers(sid, ...) fills them in. Once filled, the first category and
        // limit stay cached, and later calls with other values get the same list.
        if (_SidObjects[theSID].Members == null && _SidObjects[theSID].Object is ADGroup)
        {
          ADGroup lGroup = _SidObjects[theSID].Object as ADGroup;
          ObjectMembers lObjMembers;

          Log.Util.DebugFormat("Add members of '{0}' '{1}'.", theSID, lGroup.AdsPath);

          lObjMembers = new ObjectMembers(lGroup, lGroup.GetNestedMembers(theCategory, limit));
          // ObjectMembers is a struct, so the new value must be stored back in the dictionary to
          // replace the cached entry.
          _SidObjects[theSID] = lObjMembers;

          Log.Util.DebugFormat("Found {0} members.", lObjMembers.Members.Count);
        }
        else
        {
          Log.Util.DebugFormat("Cached {0} members of '{1}'.", _SidObjects[theSID].Members != null ? _SidObjects[theSID].Members.Count : 0, theSID);
        }
      }
      else
      {
        if (AddObject(theSID, theCategory, limit) == null)
        {
          return null;
        }
      }

      // For a cached non-group object, Members is null and null is returned.
      return _SidObjects[theSID].Members;
    }

    public bool HasVisited(string theSID)
    {
      Log.Util.DebugFormat("{0} '{1}'", _SidObjects.ContainsKey(theSID), theSID);

      return _SidObjects.ContainsKey(theSID);
    }

    private ADGroup AddGroup(string theSID)
    {
      ADGroup lGroup = null;

      Log.Util.DebugFormat("SID_Count: {0} '{1}'.", _SidObjects.Count, theSID);

      // Caches the result only when it is a group, with Members left null for GetGroupMembers to
      // fill.
      ADObject lObj = _BaseObject.GetObjectBySid(theSID);

      if (lObj is ADGroup)
      {
        lGroup = lObj as ADGroup;
        
        ObjectMembers lObjMembers = new ObjectMembers(lGroup);

        _SidObjects.Add(lGroup.SID, lObjMembers);
      }

      return lGroup;
    }

    private ADObject AddObject(string theSID, ADCategory theCategory, int limit = 1000)
    {
      Log.Util.DebugFormat("SID_Count: {0} '{1}'.", _SidObjects.Count, theSID);

      ADObject lObj = _BaseObject.GetObjectBySid(theSID);

      if (lObj is ADGroup)
      {
        ADGroup lGroup = lObj as ADGroup;

        if (_SidObjects.ContainsKey(lGroup.SID))
        {
          Log.Util.WarnFormat("Group is already listed: '{0}' - '{1}'.", lGroup.SID, lGroup.AdsPath);
        }
        else
        {
          Log.Util.DebugFormat("Add group '{0}' '{1}'.", lGroup.SID, lGroup.AdsPath);

          // Creating a group member list.
          ObjectMembers lObjMembers = new ObjectMembers(lGroup);

          _SidObjects.Add(lGroup.SID, lObjMembers);

          // lObjMembers is a copy of the struct added above; setting Members changes only the
          // local copy, so the next line writes it back.
          lObjMembers.Members = lGroup.GetNestedMembers(theCategory, limit);
          _SidObjects[lGroup.SID] = lObjMembers;

          Log.Util.DebugFormat("Found {0} members.", lObjMembers.Members.Count);
        }
      }
      else if(lObj is ISid)
      {
        if (_SidObjects.ContainsKey(((lObj as ISid).SID)))
        {
          Log.Util.WarnFormat("ADObject is already listed: '{0}'.", (lObj as ISid).SID);
        }
        else
        {
          ObjectMembers lObjMembers = new ObjectMembers(lObj);

          Log.Util.DebugFormat("Add object '{0}'.", (lObj as ISid).SID);

          _SidObjects.Add((lObj as ISid).SID, lObjMembers);
        }
      }

      return lObj;
    }

    public ADObject GetObjectByDN(string theDN)
    {
      ADObject lObj = null;

      if (_DNObjects.ContainsKey(theDN))
      {
        lObj = _DNObjects[theDN];
      }

      // Returns null on a cache miss; no directory lookup is made.
      return lObj;
    }

    public void AddObjectByDN(string theDN, ADObject theObj)
    {
      if (theObj != null && !string.IsNullOrEmpty(theDN))
      {
        // Dictionary.Add throws ArgumentException if the DN is already cached; a null object or
        // empty DN is ignored.
        _DNObjects.Add(theDN, theObj);
      }
    }
  }
}
