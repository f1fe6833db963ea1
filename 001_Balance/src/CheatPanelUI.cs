/*
 * Drives a debug cheat panel: menu handlers clear the button panel and fill it with one generated
 * button per effect, item or madness. Each button acts on the character that was current when the
 * list was built. Effect and madness buttons toggle, adding the effect if absent and removing the
 * existing instance otherwise. Separate handlers kill the current character and open or close the
 * panel object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Balance;


public class CheatPanelUI : MonoBehaviour
{

    Button button;
    public EffectApplierSettings effectApplier;
    public ItemBudgetTable budgetTable;
    public Character[] characters;
    public GameObject cheatPanel;
    public Transform panel;
    public Image image;
    public Font font;

    [SerializeField]
    private AllItemsList allItems;
    [SerializeField]
    private MadnessManagerConfig allMadnesses;

    void Awake()
    {
        // The object starts hidden; Start and Update only run once it is activated.
        gameObject.SetActive(false);
    }

    void Start () 
    {
        if (characters == null || characters.Length == 0)
        {
            characters = UnityEngine.Object.FindObjectsOfType<Character>();
        }
    }

    void Update () 
    {
        // Keeps searching each frame until at least one Character exists in the scene, since none
        // may be loaded at Start.
        if (characters == null || characters.Length == 0)
        {
            characters = UnityEngine.Object.FindObjectsOfType<Character>();
        }
    }


    public void AddEffectClick()
    {
        RemoveAllButtons();
        foreach (var introducer in effectApplier.introducers)
        {
            // Madness introducers are left to AddMadnessClick.
            if (introducer.isMadness) continue;
            string name = introducer.GetEffect().name;
            // Captured now, so clicks affect this character even if the player switches characters
            // before clicking.
            var character = CharacterMoveController.SceneInstance.CurrentCharacter.Entity;
            var effect = introducer.GetEffect();
            CreateButton(panel, new Vector2(550f, 50f), name, () =>
            {
                var result = character.Effects.Find(x => x.effect == effect);

                if (result == null)
                {
                    // The add goes to the same character checked above.
                    character.HandleAction(new AddEffect(effect));
                }
                else
                {
                    character.HandleAction(new RemoveEffectInstance(result));
                }
            });
        }
    }

    public void AddItemClick()
    {
        RemoveAllButtons();
        foreach (var item in allItems.allItems)
        {
            if (item == null) continue;

            string name = item.name;
            // Each click adds one more instance of the item; nothing checks for duplicates.
            var pool = CharacterMoveController.SceneInstance.CurrentCharacter.Entity.Items;
            var curItem = item;
            CreateButton(panel, new Vector2(550f, 50f), name, () =>
            {
                pool.AddItems(new ItemInstance(curItem, 1), true);
            });
        }
    }

    public void AddMadnessClick()
    {
        RemoveAllButtons();

        foreach (var madnessConfig in allMadnesses.AllMadnesses)
        {
            var name = madnessConfig.madness.name;
            var character = CharacterMoveController.SceneInstance.CurrentCharacter.Entity;
            var madnes = madnessConfig.madness;
            CreateButton(panel, new Vector2(550f, 50f), name, () =>
            {
                var result = character.Effects.Find(x => x.effect == madnes);

                if (result == null)
                {
                    character.HandleAction(new AddEffect(madnes));
                }
                else
                {
                    character.HandleAction(new RemoveEffectInstance(result));
                }
            });
        }
    }

    public void Anabiosis()
    {
        var hero = InputController.CurrentCharacter;
        hero.Kill();
    }

    public void Die()
    {
        var hero = InputController.CurrentCharacter;
        if (hero.IsDead) return;
        // Without an anabiosis entity the hero is killed and both animator triggers fire; with
        // one, only its fuel is set to zero.
        if (hero.Entity.AnabiosisEntity == null)
        {
            Anabiosis();
            hero.Animator.SetTrigger("anabiosis");
            hero.Animator.SetTrigger("death");
        }
        else
        {
            hero.Entity.AnabiosisEntity.Fuel = 0;
        }
    }

    public void RemoveAllButtons()
    {
        // Called before each list is built so buttons from the previous menu don't stay.
        panel.DestroyAllChildren();
    }

    public void CreateButton(Transform panel, Vector2 size, string caption, UnityAction method)
    {
        var go = new GameObject();
        go.transform.parent = panel;
        go.AddComponent<Button>();
        go.AddComponent<Text>();

        Canvas.ForceUpdateCanvases();
        // The RectTransform read here exists because the UI components added above need one.
        go.transform.GetComponent<RectTransform>().sizeDelta = size;

        var text = go.GetComponent<Text>();
        text.text = caption;
        text.font = font;
        text.fontSize = 20;

        var button = go.GetComponent<Button>();
        if (image != null) button.image = image;
        button.onClick.AddListener(method);
    }

    public void OpenClose()
    {
        // Toggles the cheatPanel object, which need not be this component's own object.
        cheatPanel.SetActive(!cheatPanel.activeSelf);
    }

    public void Close()
    {
        cheatPanel.SetActive(false);
    }
}
