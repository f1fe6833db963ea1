/*
 * A Control that answers the back button: it registers with AndroidBackButtonManager while it is
 * open and closes itself on a back press.
 */
public class ControlWithBackButtonHandler : Control, IBackButtonHandler
{
	protected override void Awake()
	{
		base.Awake();
		AndroidBackButtonManager.AddHandler(this);
	}

	public override void Open()
	{
		base.Open();
		AndroidBackButtonManager.AddHandler(this);
	}

	protected override void DoClose()
	{
		AndroidBackButtonManager.RemoveHandler(this);
		base.DoClose();
	}

	protected override void OnDestroy()
	{
		AndroidBackButtonManager.RemoveHandler(this);
		base.OnDestroy();
	}

	public virtual bool OnBackButton()
	{
		Close();
		return true;
	}
}
