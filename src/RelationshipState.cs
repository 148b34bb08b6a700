/*
 * Declares plain data holders for roles, relationships and characters, each with private fields
 * only.
 */
using UnityEngine;

public enum eRelRole
{
}

public class Role
{
    float authority;
    float accountability;
}

public class Relationship
{
    eRelRole role;
    string   roleName;
    float    strength;
}

public class Character
{
    Role myRole;
}
