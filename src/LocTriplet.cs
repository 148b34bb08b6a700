/*
 * Pairs an id with its data string, caching the id's Animator.StringToHash value so lookups can
 * match by integer hash or by exact id.
 */
using UnityEngine;

class LocTriplet
{
    int hash;
    string id;
    string data;

    public LocTriplet(string _id, string _data)
    {
        id = _id;
        data = _data;
        hash = Animator.StringToHash(_id);
    }

    public bool Matches(int tgtHash)
    {
        return hash == tgtHash;
    }

    public bool Matches(string tgtId)
    {
        return id.Equals(tgtId);
    }

    public string GetId()
    {
        return id;
    }

    public string GetString()
    {
        return data;
    }
}
