/*
 * Runs a mixing puzzle on a prop. A random numeric recipe is the password, and each entered digit
 * pours a copy of the matching powder animation into a row on a recipe panel attached to the
 * locator. A wrong digit ends the attempt at once; a full correct recipe ends it with success.
 * Either way, a temporary completion task is added to the prop and clicked for the hero. The task
 * is removed after its animation, and the entry is cleared.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class RecipeUI : PropsInterfaceUI
{
    [SerializeField]
    private List<RawImageAnimator> powders;
    [SerializeField]
    private Vector2 powderOffset;
    [SerializeField]
    private Vector2 bombOffset;
    [SerializeField]
    private int passwordLength;
    /// <summary>
    /// Digit bounds for GeneratePassword; PourPowder uses each digit as a one-based index into
    /// powders.
    /// </summary>
    [SerializeField]
    private Range<int> range = new Range<int>() { min = 1, max = 3 };

    private LayoutGroup recipeOrder;
    private GameObject bombInstance;
    private bool bombActiveOnLastFrame;

	public override void OnButtonPressed(int number, CharacterEntity hero = null)
    {
        // Unlike the intercom, the number is appended unchanged.
        pressedPassword += number;
        StartCoroutine(PourPowder(number, hero));

        // A prefix check catches a wrong digit as soon as it is entered.
        if (Password.StartsWith(pressedPassword))
        {
            if (Password.Length == pressedPassword.Length)
            {
                // Runs alongside the pour started above; BlinkButtons waits for the hero's pouring
                // task to end first.
                StartCoroutine(BlinkButtons(true, hero));
            }
        }
        else
        {
            StartCoroutine(BlinkButtons(false, hero));
        }
    }

    private IEnumerator Start()
    {
        yield return new WaitWhile(() => props.Locator == null);
        bombInstance = Instantiate(B.res.windows.RecipePrefab.asset);
        var scale = bombInstance.transform.localScale;
        // The prefab's own scale is saved before attaching and restored afterwards.
        props.Locator.Attach(bombInstance);
        // First sibling draws the panel behind the locator's other children.
        bombInstance.transform.SetAsFirstSibling();
        bombInstance.transform.localPosition = bombOffset;
        bombInstance.transform.localEulerAngles = Vector3.zero;
        bombInstance.transform.localScale = scale;
        recipeOrder = bombInstance.GetComponentInChildren<LayoutGroup>();
    }

    private void Update()
    {
        if (bombInstance == null)
        {
            return;
        }

        // Reapplied every frame.
        props.Locator.MoveOffset = powderOffset;
        // Fades react only to changes in the panel's active state since the last frame.
        if (!bombActiveOnLastFrame && bombInstance.activeInHierarchy)
        {
            bombInstance.DOFade(1, 0);
        }
        else if (bombActiveOnLastFrame && !bombInstance.activeInHierarchy)
        {
            bombInstance.DOFade(0, 0);
        }

        bombActiveOnLastFrame = bombInstance.activeInHierarchy;
    }

	/// <summary>
	/// Builds passwordLength digits, each drawn from the world's random source within range.
	/// </summary>
	protected override string GeneratePassword()
	{
		var password = new StringBuilder();
		for (var i = 0; i < passwordLength; i++)
		{
			password.Append(R.game.world.Random.Next(range.min, range.max + 1));
		}

		return password.ToString();
	}

    private IEnumerator BlinkButtons(bool rightPassword, CharacterEntity hero)
    {
		// Wait end of pouring animation.
		yield return new WaitUntil(() => hero.ActiveTask == null);

        TaskInstance task = null;
        // A fresh task instance is made for each attempt and added to the prop's list only while
        // it plays, so the locator shows it just for this run.
        if (rightPassword && successCompletion != null)
        {
            task = new TaskInstance(successCompletion, props.Holder);
        }
        else if (!rightPassword && failureCompletion != null)
        {
            task = new TaskInstance(failureCompletion, props.Holder);
        }

        var tasks = props.Holder is StatePropEntity ? (props.Holder as StatePropEntity).CurrentState.TaskInstances : props.Holder.Tasks;
        if (task != null)
        {
            tasks.Add(task);
            props.UpdateTaskLocator(tasks);
        }

        // The click waits until the hero can move and is in a looping animation.
        yield return new WaitUntil(() => hero.Instance.CanMove && hero.Instance.Animator.GetCurrentAnimatorStateInfo(0).loop);
        if (task != null)
        {
            props.Locator.ClickButton(task, hero.Instance as Hero);
        }

        // The locator stays hidden until CompleteTask shows it again.
        props.Locator.SetActive(false);

		// Wait start of blinking animation.
		yield return new WaitWhile(() => hero.ActiveTask == null);

		// Wait end of blinking animation.
		yield return new WaitUntil(() => hero.ActiveTask == null);

        // Takes the temporary task off the list and refreshes the locator.
        if (task != null)
        {
            tasks.Remove(task);
            props.UpdateTaskLocator(tasks);
        }

        CompleteTask();
    }

    private void OnDisable()
    {
        // Disabling mid-attempt still shows the locator and clears the entry.
        CompleteTask();
    }

    private void CompleteTask()
    {
        if (props.Locator != null)
        {
            props.Locator.SetActive(true);
            props.Locator.RebuildTasks();
        }

        ClearPassword();
    }

    private IEnumerator PourPowder(int number, CharacterEntity hero)
    {
        // Digit 1 selects the first powder.
        var powder = powders[number - 1];
        var copy = Instantiate(powder);
        copy.SetParent(recipeOrder);
        var animator = copy.GetComponent<RawImageAnimator>();
        animator.Loop = false;
        // The copy stays hidden until the locator's active button is in place.
        copy.SetActive(false);

        // On child's component fire TaskLocator.RebuildTaskStateWithButtons, this method lead to reset all copies.
        yield return new WaitUntil(() => props.Locator.IsActiveButtonOnPlace);
        // ClearPassword may have destroyed the copy meanwhile; the Unity null check covers that.
        if (copy != null)
        {
            copy.SetActive(true);
        }
    }

	private void ClearPassword()
    {
        pressedPassword = string.Empty;

		if (recipeOrder != null)
        {
            // Removes every poured copy from the row.
            recipeOrder.transform.DestroyAllChildren();
        }
    }
}
