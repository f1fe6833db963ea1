/*
 * Shows the squad's tools, both those held by characters and those carried, as a horizontally
 * scrolling grid and links each image to a repair window. EnableToolsWindow stores the workbench
 * and character, pauses the game outside the tutorial and calls Init. Init rebuilds the images,
 * pads the grid to whole pages and computes the scroll step. The arrows follow the normalized
 * scroll position, and the repair window calls Init again through UpdateAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ToolsWindow : ControlModal
{
    [SerializeField] private GameObject ItemImageContent;
    [SerializeField] private RepairWindow repairWindow;
    
    [SerializeField] private ToolItemImage itemImage;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private ArrowButtonUI leftArrowButton;
    [SerializeField] private ArrowButtonUI rightArrowButton;
    
    [SerializeField] private Text toolsWindowCaption;
    [SerializeField] private string toolsWindowCaptionText;
    [SerializeField] private Text toolsWindowBody;
    [SerializeField] private string toolsWindowBodyText;

    private ITaskHolder workBench;
    private CharacterEntity character;
    
    [SerializeField] private float scrollStep = 0.1f;
    
    private List<ItemInstance> items = new List<ItemInstance>();
    private List<ToolItemImage> itemImages = new List<ToolItemImage>();
    /// <summary>
    /// Five rows with three columns visible make one page of 15 cells; CalcScrollStep and
    /// InitArrows both rely on these values.
    /// </summary>
    int rowCount = 5;
    int columnCountOnScreen = 3;

    protected override void Awake()
    {
        base.Awake();
        toolsWindowCaption.text = LC.T(toolsWindowCaptionText);
        toolsWindowBody.text = LC.T(toolsWindowBodyText);
    }

    /// <summary>
    /// Pads the content with empty RectTransforms up to a whole number of pages and returns the
    /// part of the scroll range one page covers. With 17 items there are 3 full columns, and 17 %
    /// 15 = 2, so 13 empties are added. These add 3 more columns, for 6 in total, and the step is 3
    /// / (6 - 3) = 1. With 40 items it adds 5 empties, reaches 9 columns and returns 0.5.
    /// </summary>
    float CalcScrollStep(int itemsCount)
    {
        int columnCount = itemsCount / rowCount;

        //add empty gameObjects
        int countInPageWithEmpty = rowCount * columnCountOnScreen;
        int countMod = itemsCount % countInPageWithEmpty;

        if (countMod > 0)
        {
            for (int i = 0; i < (countInPageWithEmpty - countMod); i++)
            {
                GameObject go = new GameObject();
                go.AddComponent<RectTransform>();
                go.transform.SetParent(ItemImageContent.transform, false);
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
            }

            int countInPage = (countInPageWithEmpty - countMod) % rowCount;
            int columnCountAdd = (countInPageWithEmpty - countMod) / rowCount;

            columnCount += countInPage <= 0 ? columnCountAdd : columnCountAdd + 1;
        }

        // With 15 or fewer items the divisor is zero or negative; InitArrows keeps both arrows off
        // in that case.
        return (float) columnCountOnScreen / (columnCount - columnCountOnScreen);
    }

    void Init()
    {   
        scrollRect.horizontalNormalizedPosition = 0;
        ItemImageContent.transform.DestroyAllChildren();

        // Holds one entry per squad character, null when that character has no tool; the query is
        // lazy and is read again by Contains below.
        var equipedTools = R.game.world.squad.Characters
            .Select(x => x.Ammo.ToolItem);

        var equipedToolsInfo =
            equipedTools?.Where(x =>
                {
                    
                    return x != null && x.item is ToolWeapon w && w.showInToolsWindow;
                });

        List<ItemInstance> tools = new List<ItemInstance>();
        if (equipedToolsInfo != null)
        {
            tools.AddRange(equipedToolsInfo);
        }

        // A carried tool is skipped when its durability is zero and it has no repair task.
        IEnumerable<ItemInstance> itemInstances =
            R.game.world.squad.Items.ReadableItems.Where(x =>
                x.item is ToolWeapon w && w.showInToolsWindow && !(x.Durability == 0 && (w.RepairTask == null)));
        

        tools.AddRange(itemInstances.ToList());

        // SortTools also drops any instance whose own ShowInToolsWin flag is off.
        items = SortTools(tools);
        
        repairWindow.TaskHolder = workBench;
        repairWindow.character = character;
        itemImages.Clear();
        
        foreach (var item in items)
        {
            var itemImage = AddImage(item);
            itemImages.Add(itemImage);

            // Marks the tools currently held by a character as in use.
            if (equipedTools.Contains(item))
                itemImage.IsInUse = true;
            else
                itemImage.IsInUse = false;
        }

        repairWindow.UpdateAction = Init;
        InitArrows();
        
        // Runs after the images are added, so the padding objects come after the real items.
        scrollStep = CalcScrollStep(items.Count);
    }

    void InitArrows()
    {
        float currentPosition = scrollRect.horizontalNormalizedPosition;

        // Positions within 0.001 of either end count as that end; when everything fits on one
        // page, neither arrow is shown.
        if (items.Count <= rowCount * columnCountOnScreen)
        {
            rightArrowButton.Activate(false);
            leftArrowButton.Activate(false);
        }
        else if (currentPosition < 0.001)
        {
            leftArrowButton.Activate(false);
            rightArrowButton.Activate(true);       
        }
        else if (currentPosition > 0.999)
        {
            rightArrowButton.Activate(false);
            leftArrowButton.Activate(true); 
        }
        else
        {
            rightArrowButton.Activate(true);
            leftArrowButton.Activate(true); 
        }
    }
    /// <summary>
    /// Each image opens the repair window when clicked, clears all selections through UnselectAll
    /// and reports itself as the repair window's current item.
    /// </summary>
    private ToolItemImage AddImage(ItemInstance instance)
    {
        var item = Instantiate(itemImage);
        item.Init(instance);
        item.dragParent = gameObject;
        item.OnClick = () => InitRepairWindow(instance);
        item.SelectionAction = UnselectAll;
        item.SetCurrentItem = SetCurrentToolItem;
        item.SetParent(ItemImageContent);
        return item;
    }

    private void SetCurrentToolItem(ToolItemImage tool)
    {
        repairWindow.currentToolItemImage = tool;
    }
    
    /// <summary>
    /// Groups instances of the same item together and keeps the order in which items first appear.
    /// Within a group, higher durability comes first, and ties go after existing entries. For
    /// durabilities A5, B3, A9, A2 the list grows as [A5], [A5, B3], [A9, A5, B3], [A9, A5, A2,
    /// B3].
    /// </summary>
    List<ItemInstance> SortTools(IEnumerable<ItemInstance> items)
    {
        var sortedItems = new List<ItemInstance>();
        foreach (var item in items)
        {
            if (!item.ShowInToolsWin)
                continue;
            
            var matchedItems = sortedItems.FindAll(itemIns => itemIns.item == item.item);
            if (matchedItems.Count > 0)
            {
                var inserted = false;
                foreach (var itemIns in matchedItems)
                {
                    if (item.Durability > itemIns.Durability)
                    {
                        sortedItems.Insert(sortedItems.FindIndex(itemIn => itemIn == itemIns), item);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted)
                {
                    sortedItems.Insert(
                        sortedItems.FindIndex(itemIn => itemIn == matchedItems[matchedItems.Count - 1]) + 1, item);
                }
            }
            else
            {
                sortedItems.Add(item);
            }
        }

        return sortedItems;
    }
    
    void InitRepairWindow(ItemInstance item)
    {    
        repairWindow.LoadTool(item);
    }

    public void ScrollLeftClick()
    {
        SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);

        // A step that would reach the left edge snaps the position to 0 and turns the left arrow
        // off.
        if (scrollRect.horizontalNormalizedPosition - scrollStep < 0.001f)
        {
            scrollRect.horizontalNormalizedPosition = 0;     
            leftArrowButton.Activate(false);  
        }
        else
        {
            scrollRect.horizontalNormalizedPosition -= scrollStep;

            if (scrollRect.horizontalNormalizedPosition < 0.001f)
            {
                rightArrowButton.Activate(false);
            }
        }

        // After moving left there is room to scroll right again, so the right arrow is turned back
        // on.
        if (!rightArrowButton.Active)
        {
            rightArrowButton.Activate(true);
        }
    }

    public void ScrollRightClick()
    {
        SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
        
        // A step that would reach the right edge snaps the position to 1 and turns the right arrow
        // off.
        if (scrollRect.horizontalNormalizedPosition + scrollStep > 0.999f)
        {
            scrollRect.horizontalNormalizedPosition = 1f;         
            rightArrowButton.Activate(false);  
        }
        else
        {
            scrollRect.horizontalNormalizedPosition += scrollStep;

            if (scrollRect.horizontalNormalizedPosition > 0.999f)
            {
                rightArrowButton.Activate(false);
            }
        }
        
        // After moving right there is room to scroll left again.
        if (!leftArrowButton.Active)
        {
            leftArrowButton.Activate(true);
        }
    }
    
    public void EnableToolsWindow(bool enable, ITaskHolder holder, CharacterEntity c)
    {
        // Reset scroll
        scrollRect.horizontalNormalizedPosition = 0;
        // Stored before Init, which hands them to the repair window.
        workBench = holder;
        character = c;
        gameObject.SetActive(enable);
        
        if (!enable)
        {
            if (!MainMenuScene.TutorialSelected)
                GamePanel.SceneInstance.Pause(false);
            GamePanel.SceneInstance.CurrentWindow = null;
        }
        else
        {
            if (!MainMenuScene.TutorialSelected)
                GamePanel.SceneInstance.Pause(true);
            GamePanel.SceneInstance.CurrentWindow = GamePanel.SceneInstance.toolsWindow;
            // Init runs once the window is active and registered as current, and before
            // repairWindow.Reset.
            Init();
            repairWindow.Reset();
        }
    }

    void UnselectAll()
    {
        foreach (var itemImage in itemImages)
        {
            itemImage.Unselect();
        }
    }

    /// <summary>
    /// Plays the click sound and closes through OnCloseButton, the same path the back button uses.
    /// </summary>
    protected override void DoClose()
    {
        SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
        OnCloseButton();
    }

    public void OnCloseButton()
    {
        GamePanel.SceneInstance.ShowToolsWindow(false, null, null, true, false);
    }

    protected override Action OnBackButton(Transform parent)
    {
        return OnCloseButton;
    }

    public override bool OnBackButton()
    {
        OnCloseButton();
        return true;
    }
}
