/*
 * Rebinds a SkinnedMeshRenderer to another hierarchy's bones by matching transform names, so the
 * mesh follows that skeleton's pose. SetBones stores the source and rebinds at once if the
 * component is active, and OnEnable rebinds with the stored source.
 */
using System.Collections.Generic;
using UnityEngine;

public class InheritSkinnedMeshPose : MonoBehaviour
{
    private GameObject whereToTakeBones;

    public static void CopyBones(SkinnedMeshRenderer to, GameObject whereToTakeBones)
    {
        if (whereToTakeBones == null)
        {
            return;
        }
        var boneMap = new Dictionary<string, Transform>();

        // Names must be unique in the source hierarchy, because Dictionary.Add throws on a
        // duplicate.
        whereToTakeBones.GetComponentsInChildren<Transform>().ForEach(
            t => boneMap.Add(t.name, t)
        );
        var bones = to.bones;
        for (var boneNum = 0; boneNum < bones.Length; boneNum++)
        {
            var boneName = bones[boneNum].name;

            // TryGetValue writes straight into the array slot, so an unmatched bone becomes null
            // instead of keeping its old transform.
            if (!boneMap.TryGetValue(boneName, out bones[boneNum]))
            {
                LogModule<LogModuleConfigs.Global>.e("failed to get bone: " + boneName);
            }
        }

        to.bones = bones;
    }

    public void SetBones(GameObject bones)
    {
        whereToTakeBones = bones;
        if (!isActiveAndEnabled)
        {
            return;
        }
        CopyBones(GetComponent<SkinnedMeshRenderer>(), whereToTakeBones);
    }

    void OnEnable()
    {
        CopyBones(GetComponent<SkinnedMeshRenderer>(), whereToTakeBones);
    }
}
