/*
 * Builds a display copy of a character's model under content for a preview camera. It instantiates
 * the model, moves it onto characterLayer and gives it the description's animator controller. It
 * strips CharacterState behaviours and resets the local transform. It then adds a constant
 * highlight, removes a TaskLighter and deletes the held tool's model. The tool is found by reading
 * non-public fields through reflection.
 */
using HighlightingSystem;
using System;
using System.Reflection;
using UnityEngine;

public class CharacterModelCamera : MonoBehaviour
{
    [SerializeField] private GameObject content;
    [SerializeField] private string characterLayer;

    public void Ctor(Character character)
    {
        GameObject model = Instantiate(character.Model);
        model.SetParent(content);
        model.SetLayerRecursively(characterLayer);

        Animator modelAnimator = model.GetComponent<Animator>();
        modelAnimator.runtimeAnimatorController = character.Entity.Description.animatorController;
        // CharacterState behaviours are destroyed on the copy so its animator does not run them.
        modelAnimator.GetBehaviours<CharacterState>().ForEach(state => Destroy(state));

        model.transform.localPosition = Vector3.zero;
        model.transform.localEulerAngles = Vector3.zero;

        model.AddComponent<Highlighter>().ConstantOn(B.gameSettings.visual.selection.HighlightCharacterColor);

        DestroyUnnecessaryComponent(typeof(TaskLighter), model);


        // The field names "toolObj" and "modelInstance" must match the real fields. GetField
        // returns null for a missing name, and the following GetValue call would then throw.
        BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        FieldInfo fieldToolObject = character.Ammo.GetType().GetField("toolObj", bindingFlags);

        WeaponToolObject toolObject = fieldToolObject.GetValue(character.Ammo) as WeaponToolObject;
        if (toolObject != null)
        {
            var modelShowInGame = (GameObject) toolObject.GetType().GetField("modelInstance", bindingFlags).
                GetValue(toolObject);

            // The tool is matched by the name of its in-game instance. Only the first child found
            // with that name is destroyed.
            Transform itemModel = model.transform.FindChildRecursively(modelShowInGame.name);
            if (itemModel != null)
                Destroy(itemModel.gameObject);
        }
    }

    private void DestroyUnnecessaryComponent(Type type, GameObject model)
    {
        // Inactive children are searched too, and only the first component found is destroyed.
        Component unnecessaryComponent = model.GetComponentInChildren(type, true);
        if (unnecessaryComponent != null)
            Destroy(unnecessaryComponent);
    }
}
