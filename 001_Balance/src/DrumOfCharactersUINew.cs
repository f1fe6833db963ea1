/*
 * Keeps the row of hero icon buttons in hotkey order and mirrors the hero selection reported by
 * CharacterMoveController. AddIcon puts a new icon into the first slot whose HotKey does not match
 * its position, labels it by that position, and reorders siblings by HotKey. Start waits until the
 * controller exists before subscribing to selection changes, and OnDestroy unsubscribes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DrumOfCharactersUINew : MonoBehaviour 
{
    [SerializeField]
    private CharacterIconControlUI buttonPrefab;

    private Hero currentCharacter;

    private List<CharacterIconControlUI> icons = new List<CharacterIconControlUI>();
    public List<CharacterIconControlUI> Icons
    {
        get { return icons; }
    }

    public void AddIcon(Hero character)
    {
        var instance = Instantiate(buttonPrefab);
        instance.Ctor(character);
        instance.SetParent(this);
        instance.SelectDeselect(false);

        bool wasInsert = false;
        // Finds the first gap in the hotkey sequence. For example, with hotkeys 1, 2 and 4, index
        // 2 does not match 3, so the new icon goes at index 2 and is labelled "3"; with no gap it
        // is appended.
        for (int i = 0; i < icons.Count; i++)
        {
            if (icons[i].HotKey != i + 1)
            {
                icons.Insert(i, instance);
                wasInsert = true;
                break;
            }
        }
        if (!wasInsert)
            icons.Add(instance);

        instance.SetKeyText((icons.FindIndex(ch => ch.CurrentCharacter == character) + 1).ToString());
        UpdateSiblingIndexes();
    }

    private void UpdateSiblingIndexes()
    {
        for (var i = 0; i < icons.Count; i++)
        {
            // Sibling order follows each icon's HotKey, not its position in the list.
            icons[i].gameObject.transform.SetSiblingIndex(icons[i].HotKey-1);
        }
    }

    public void RemoveIcon(Hero character)
    {
        var icon = icons.Find(i => i.CurrentCharacter == character);
        if (icon == null)
            return;
        icons.Remove(icon);
        Destroy(icon.gameObject);
        UpdateSiblingIndexes();
    }

    private void ChangedSelection(Hero character)
    {
        // Reselecting the current hero changes nothing.
        if (character == currentCharacter)
            return;

        var icon = icons.Find(x => x.CurrentCharacter == character);

        currentCharacter = character;
        foreach (var button in icons)
        {
            if (button != icon)
                button.SelectDeselect(false);
        }

        icon.SelectDeselect(true);
    }

    private IEnumerator Start()
    {
        // Polls every frame until a CharacterMoveController is registered in the scene.
        yield return new WaitUntil(() => SceneObj<CharacterMoveController>.SceneInstanceSilent != null);
        SceneObj<CharacterMoveController>.SceneInstance.OnChangeSelection += ChangedSelection;
    }

    private void OnDestroy()
    {
        SceneObj<CharacterMoveController>.SceneInstance.OnChangeSelection -= ChangedSelection;
    }

    public int IndexOfIcon(Hero character)
    {
        return icons.FindIndex(i => i.CurrentCharacter == character);
    }

    public int IconsCount()
    {
        return icons.Count;
    }
}
