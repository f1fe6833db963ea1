/*
 * Modal window where two heroes trade items: each side shows a hero's items pool, equipment
 * window, name and face. Ctor fills both sides; the left pool is shown with its current item count
 * as its size, the right with its capacity. Destroying the window hides both pools and equipment
 * windows, which removes their ammunition subscriptions. Closing goes through the game panel's
 * ShowExchange with nulls.
 */
using Balance;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ExchangeUI : ControlModal
{
    [SerializeField]
	private Text            label;

	[SerializeField]
	private Text leftName;
	
	[SerializeField]
	private Text rightName;

	[SerializeField]
	private Image leftFace;

	[SerializeField]
	private Image rightFace;

	[SerializeField]
	private ItemsPoolUI         leftPool;

	[SerializeField]
	private ItemsPoolUI         rightPool;

	[SerializeField]
	private EquipmentWindow     leftWindow;

	[SerializeField]
	private EquipmentWindow     rightWindow;

    private Transform backgroundDarkParent;

    protected override Transform BackgroundDarkParent
    {
        get
        {
            // The first GamePanel found is cached, so the scene search runs only once.
            backgroundDarkParent = backgroundDarkParent ?? FindObjectOfType<GamePanel>().transform;
            return backgroundDarkParent;
        }
    }

    public ItemsPool LeftPool
    {
		get { return leftPool.Pool.Pool; }
    }

    public ItemsPool  RightPool
    {
        get { return rightPool.Pool.Pool; }
    }

	public void Ctor(ItemsPoolComponent leftHero, ItemsPoolComponent rightHero)
	{
		// The left grid gets exactly as many places as the left hero holds items, while the right
		// grid is sized by capacity.
		leftPool.Show(leftHero, leftHero.Pool.ItemsCount);
		rightPool.Show(rightHero, rightHero.Capacity);

		// Each side's Hero component binds that side's equipment window.
		leftWindow.Show(leftHero.GetComponent<Hero>());
		rightWindow.Show(rightHero.GetComponent<Hero>());

		leftName.text = LC.T("name_in_inventory",  System.Environment.NewLine, leftHero.Caption);
		rightName.text = LC.T("name_in_inventory", System.Environment.NewLine, rightHero.Caption);

		leftFace.sprite = leftHero.Icon;
		rightFace.sprite = rightHero.Icon;

		label.text = LC.T("exchange_label");
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.exchangedWindowCloseSound);
		// Hiding the equipment windows unsubscribes them from their heroes' ammunition events.
		leftPool.Hide();
		rightPool.Hide();

		leftWindow.Hide();
		rightWindow.Hide();
	}

	protected override void DoClose()
	{
		SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
		base.DoClose();
	}

    protected override System.Action OnBackButton(Transform parent)
    {
        return OnCloseButton;
    }

    public override bool OnBackButton()
    {
        OnCloseButton();
        return true;
    }
    public void OnCloseButton()
    {
        // Passing nulls to ShowExchange is the route used to close this window.
        SceneObj<GamePanel>.SceneInstance.ShowExchange(null, null);
    }
}
