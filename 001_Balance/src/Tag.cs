/*
 * Tag is a serializable named label that equals another tag or a string with the same name; the
 * empty subclasses give each tag category its own type for serialized fields.
 */
using System;
using UnityEngine;

[Serializable]
public class Tag
{
    public string name;

    public Tag()
    {
    }

    /// <summary>
    /// Checks for Tag before string and compares names only, so tags of different subclasses with
    /// the same name are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        var tag = obj as Tag;
        if (tag != null)
        {
            return name == tag.name;
        }

        var str = obj as string;
        return str != null && name == str;
    }

    /// <summary>
    /// Hashes by name to match Equals; a null name gives 0.
    /// </summary>
    public override int GetHashCode()
    {
        if (name == null)
            return 0;
        return name.GetHashCode();
    }

    /// <summary>
    /// Two null tags are equal; a null on one side gives false.
    /// </summary>
    public static bool operator ==(Tag a, Tag b)
    {
        if (object.ReferenceEquals(a,b))
            return true;
        if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null))
            return false;
        return a.name == b.name;
    }

    public static bool operator !=(Tag a, Tag b)
    {
        return !(a == b);
    }

    public static implicit operator string(Tag tag)
    {
        return tag.name;
    }
}

[Serializable]
public class FurnitureTag : Tag
{ }

[Serializable]
public class ItemTag : Tag
{ }

[Serializable]
public class RoomTag : Tag
{ }

[Serializable]
public class RandomTag : Tag
{ }

[Serializable]
public class ItemKindTag : Tag
{ }

[Serializable]
public class BuildingTag : Tag
{ }

[Serializable]
public class EffectTag : Tag
{ }

[Serializable]
public class CharacterInteractionAnimationsType : Tag {
    /// <summary>
    /// Shared default value with the name none.
    /// </summary>
    public static readonly CharacterInteractionAnimationsType none = new CharacterInteractionAnimationsType() { name = "none" };
}

[Serializable]
public class CharacterChangePoseAnimations : Tag { }

[Serializable]
public class CharacterEquipDisarmToolAnimations : Tag { }

[Serializable]
public class CharacterPutTakeFlashlightAnimations : Tag { }

[Serializable]
public class TaskTag : Tag { }

[Serializable]
public class TaskIconTag : Tag { }

[Serializable]
public class PlayerStatTag : Tag { }
