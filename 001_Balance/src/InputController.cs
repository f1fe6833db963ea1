/*
 * Reads mouse and keyboard every frame to pan, rotate and zoom the camera, select heroes and order
 * the current one to move, highlight and click world objects, and open or close game windows.
 * Update does nothing while loading; on the first loaded frame it runs InputEnable to pick and
 * center a hero, and from the next frame it calls the handlers in a fixed order, because
 * GetObjectsUnderMouse fills ObjectsUnderMouse and HighlightedObject for ObjectClicked, which sets
 * characterClicked for CharacterControl. CameraMove sums keyboard, drag and screen-edge movement
 * and passes it to the active ICameraRegime from the static cameraRegimes table. Much of the state
 * is static and shared with the static helpers, and AwakeSingleton resets it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class InputController : SingletonComponent<InputController>
{
	const float onePointDistance = 0.05f;

	#region Runtime

	[SerializeField]
	float cameraRotationTime = 1f;
	/// <summary>
	/// Update lerps the ambient and directional light between these bounds by
	/// PlayerProfile.Brightness every frame; for example, Brightness 0.5 gives an ambient intensity
	/// of 0.9 + 0.5 * 1.35 = 1.575.
	/// </summary>
	[SerializeField]
	float brightnessAmbientMin = 0.9f;
	[SerializeField]
	float brightnessAmbientMax = 2.25f;
	[SerializeField]
	float brightnessDirectionalMin = 0.22f;
	[SerializeField]
	float brightnessDirectionalMax = 0.37f;
	/// <summary>
	/// Multiplies both the keyboard pan axis and the screen-edge pan in CameraMove.
	/// </summary>
	[SerializeField, Tooltip("Скорость движения камеры клавишами по горизонтали")] float cameraControlHorizontalSpeed = 1f;
	[SerializeField, Tooltip("Скорость движения камеры клавишами по вертикали")] float cameraControlVerticalSpeed = 1f;
	[SerializeField, Tooltip("Чувствительность камеры")]
	float sensitivity;
	/// <summary>
	/// Viewport inset of the edge-scroll zone. The x inset is divided by ResolutionRatio, so at the
	/// reference aspect both insets come to the same number of pixels.
	/// </summary>
	[SerializeField, Range(0f, 0.5f)]
	float distFromEdgeOfScreen;
	/// <summary>
	/// Inset of the inner rectangle whose corners are the centers of the rounded edge-scroll
	/// corners in CalculateCursorClampPos.
	/// </summary>
	[SerializeField, Range(0f, 0.5f), Tooltip("Должно быть обязательно больше чем distFromEdgeOfScreen.")]
	float distFromPointToTurnArrow;
	/// <summary>
	/// Bounds on the current hero's offset from the viewport center (0.5) in WindowCameraRegime,
	/// unless the hero's entity supplies its own CameraRect. For example, min -0.2 and max 0.2 keep
	/// the hero between viewport 0.3 and 0.7.
	/// </summary>
	[SerializeField]
	public Vector2 cameraWindowMin;
	[SerializeField]
	public Vector2 cameraWindowMax;
	/// <summary>
	/// When non-zero, InputEnable shifts CameraStartPos horizontally so that the screen center
	/// would lie over this point; zero means no shift.
	/// </summary>
	[SerializeField]
	Vector3 worldCenterPos;
	[SerializeField]
	float cameraOvertakeSpeed;
	/// <summary>
	/// Compared against a squared pixel distance, so a value of 25 lets the cursor move up to 5
	/// pixels between press and release and still count as a click.
	/// </summary>
	[SerializeField]
	float isClickedOnSamePosDistance;
	[SerializeField]
	Light directionalLight;
	/// <summary>
	/// Added or subtracted once per frame while Shift+N or Shift+M is held, so the rate depends on
	/// frame rate.
	/// </summary>
	[SerializeField]
	float intensityChangeValue;
	[SerializeField]
	GameObject mouseSeeThroughObject;
	[SerializeField]
	bool cameraRotationInverted;
	[SerializeField]
	EasingFunctions.Easing cameraEasingFunction;
	/// <summary>
	/// Copied into the static WorldLayers in AwakeSingleton, because static MouseWorldPosByObjects
	/// has no instance to read it from.
	/// </summary>
	[SerializeField, Tooltip("Маска объектов, по которым происходит слежение за фонариком.")]
	LayerMask worldLayers;

	bool charDoubleButton;
	/// <summary>
	/// Reset at the start of ObjectClicked each frame and read by CharacterControl later in the
	/// same frame, so a click that selected a hero does not also send a move order.
	/// </summary>
	bool characterClicked;
	bool isManualRegime;

	/// <summary>
	/// True only while CameraMove runs a mouse drag; ManualCameraRegime reads it to tell a
	/// world-space drag delta from a key or edge delta.
	/// </summary>
	static bool isMouseMove;
	bool arrowsPressedOnLastFrame, arrowsPressed;

	bool isGameLoaded;

	/// <summary>
	/// Window in unscaled seconds for both mouse double clicks and double presses of a hero hotkey.
	/// </summary>
	public float timeToCheckDoubleClick = 0.4f;

	bool isDoubleClick;
	/// <summary>
	/// Ground point under the cursor at the last press. Drag panning measures movement against it,
	/// and several branches reset it to the current ground point.
	/// </summary>
	Vector3 clickPos;
	/// <summary>
	/// Screen position at the last press, used by IsCameraOnSamePos to tell a click from a drag.
	/// </summary>
	Vector3 clickedMousePos;
	Vector3 deltaOnLastFrame;
	float clickedTimeForCheckDoubleClick;
	float clickedTimeForCheckDoubleButton;

	/// <summary>
	/// Set when a press starts over UI; it blocks drag panning until both buttons are released or
	/// NotifyCameraScrolled clears it.
	/// </summary>
	public bool IsMouseClickedUIStatic;

	#region Events

	/// <summary>
	/// Static events, so subscribers attach to the class rather than to any one InputController
	/// instance.
	/// </summary>
	public static event Action OnCameraSet;
	public static event Action<float> OnCameraRotate;
	public static event Action<float> OnCameraScroll;
	public static event Action<Vector3, bool> OnCharacterManualControl;
	public static event Action<bool> OnSwitchManualControl;
	public static event Action OnDoubleClick;
	public static event Action OnMouseClicked;
	public static event Action OnInputEnabled;
	public static event Action<Vector3> OnMouseNearEdge;

	#endregion

	#region Properties

	/// <summary>
	/// Управление камерой
	/// </summary>
	bool IsManualRegime
	{
		get { return isManualRegime; }
		// Also sets the static IsManualControl that CameraMove reads when it decides whether to
		// keep the current regime.
		set
		{
			isManualRegime = value;
			IsManualControl = value;
		}
	}

	public static LayerMask WorldLayers { get; private set; }

	#endregion

	#endregion

	#region Static

	/// <summary>
	/// Set by CenterCameraOnCharacter and cleared by CameraMove whenever the window regime is
	/// active; CharacterControl reads it after a move order.
	/// </summary>
	static bool isCharacterDoubleClicked;
	/// <summary>
	/// Nullable, so the first InputEnable captures the light's scene intensity and later calls
	/// restore the last value set by SetLightIntensity.
	/// </summary>
	static float? currentLightIntensity;
	/// <summary>
	/// Outer edge-scroll rectangle in screen pixels. CameraMove recomputes both corners before
	/// CalculateCursorClampPos reads them.
	/// </summary>
	static Vector3 screenLeftBottom;
	static Vector3 screenRightTop;

	public static bool cursorOnGameLog = false;

	#region Runtime

	/// <summary>
	/// Horizontal plane at y = 0 through the origin; every screen-to-world conversion here
	/// intersects this plane. The Raycast result is ignored, so the point depends on the distance
	/// Raycast reports even when the ray misses.
	/// </summary>
	static Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
	/// <summary>
	/// Heroes in hotkey order. AddCharacterButton fills the first null slot before appending, so
	/// existing indices, and with them the Hero1, Hero2... keys, stay put.
	/// </summary>
	static List<Hero> characterButtons = new List<Hero>();
	/// <summary>
	/// Screen areas over which edge scrolling is suppressed. Destroyed entries are pruned lazily by
	/// IsMouseOnGraphicToHideArrow.
	/// </summary>
	static List<Graphic> graphicsToHideArrow = new List<Graphic>();

	public static List<Graphic> GraphicsToHideArrow 
	{
		get { return graphicsToHideArrow; }
	}

    #region Properties

    /// <summary>
    /// Set only in the non-drag branch of CameraMove, to the cursor clamped into the edge rectangle
    /// or onto a corner arc.
    /// </summary>
    public static Vector3 MouseScreenClampPos { get; private set; }
	public static Vector3 MouseScreenPos { get { return Input.mousePosition; } }
	public static Vector3 MouseWorldPos
	{
		get
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			float dist; groundPlane.Raycast(ray, out dist);
			return ray.GetPoint(dist);
		}
	}
	/// <summary>
	/// Among active non-character highlightable objects hit on WorldLayers within 10000 units,
	/// picks the one whose collider bounds center lies nearest the ray and returns that center with
	/// y set to 0. With no qualifying hit it returns the plain ground point.
	/// </summary>
	public static Vector3 MouseWorldPosByObjects
	{
		get
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			Vector3 retPos = MouseWorldPos;
			var rayCastAll = Physics.RaycastAll(ray, 10000, (int)WorldLayers);
			float retpointDist = -1;
			foreach (var hit in rayCastAll)
			{
				var objectHighLight = hit.transform.gameObject.GetComponent<ObjectHighlight>();
				if (objectHighLight == null)
					continue;

				if (!objectHighLight.isActiveAndEnabled)
					continue;

				if (objectHighLight is CharacterHighlight)
					continue;

				var pointDist = hit.collider.bounds.center.Distance(ray);
				if (retpointDist < 0 || retpointDist > pointDist)
				{
					retpointDist = pointDist;
					retPos = hit.collider.bounds.center;
				}
			}
			retPos.y = 0;
			return retPos;
		}
	}
	/// <summary>
	/// Writes are dropped with a warning while LockCameraMove is set, so every path that moves the
	/// camera through this property respects the lock.
	/// </summary>
	public static Vector3 CameraPos
	{
		get { return Camera.main.transform.position; }
		set
		{
			if (LockCameraMove)
			{
				Log.w("Camera Move is Locked");
				return;
			}
			Camera.main.transform.position = value;
		}
	}

	public static float ResolutionRatio { get; private set; }
	public static Vector3 CameraStartPos { get; private set; }
	public static List<GameObject> ObjectsUnderMouse { get; private set; }
	public static RaycastHit[] HitsUnderMouse { get; private set; }

	/// <summary>
	/// Turns off the old highlight before turning on the new one. Assigning the same object again
	/// switches it off and on, which GetObjectsUnderMouse avoids by comparing first.
	/// </summary>
	public static ObjectHighlight HighlightedObject
	{
		get { return highlightedObject; }
		set
		{
			if (highlightedObject != null)
				highlightedObject.HightLightOff();

			highlightedObject = value;

			if(highlightedObject != null)
				highlightedObject.HightLightOn();
		}
	}
	static ObjectHighlight highlightedObject;

	/// <summary>
	/// True for any open window, not only the inventory.
	/// </summary>
	public static bool IsInventoryOpen 
	{ 
		get { return GamePanel.SceneInstance.CurrentWindow != null; }
	}

	public static bool IsMouseOnUI 
	{ 
		get { return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(); }
	}

	public static bool IsGameStopped 
	{ 
		get { return R.game == null || GamePanel.IsGamePaused || IsInventoryOpen; }
	}
	
	public static bool IsMouseOutOfGame 
	{ 
		get { return IsMouseOnUI || IsGameStopped || IsInventoryOpen; }
	}

	public static bool IsCameraManualControl 
	{ 
		get { return IsManualControl; }
	}

	#endregion

	static bool isManualControl;
	public static bool IsManualControl
	{
		get { return isManualControl; }
		set
		{
			isManualControl = value;
		}
	}
	static bool needToCenterCamera;
	static ICameraRegime cameraRegime;
	static Dictionary<Type, ICameraRegime>cameraRegimes;
	public static bool LockCameraMove;

	/// <summary>
	/// Ground point under the viewport center; centering, zone clamping and rotation all use it as
	/// the camera's reference point.
	/// </summary>
	public static Vector3 ScreenCenterWorldPos
	{
		get
		{
			Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f));
			float dist; groundPlane.Raycast(ray, out dist);
			return ray.GetPoint(dist);
		}
	}

	public bool IsCameraOnSamePos
	{
		get
		{
			// Squared pixel distance from the last press, compared with the squared threshold
			// isClickedOnSamePosDistance.
			return (clickedMousePos - Input.mousePosition).sqrMagnitude < isClickedOnSamePosDistance;
		}
	}

	public void NotifyCameraScrolled()
	{
		IsMouseClickedUIStatic = false;
	}

	bool IsMouseOnGraphicToHideArrow
	{
		get
		{
			// Iterates backwards so that RemoveAt on a destroyed graphic does not skip the next
			// entry.
			for (int i = graphicsToHideArrow.Count - 1; i >= 0; i--)
			{
				Graphic g = graphicsToHideArrow[i];
				if (g == null)
				{
					graphicsToHideArrow.RemoveAt(i);
					continue;
				}
				if (!g.IsActive())
					continue;

				// The rect is scaled by localScale.x only and offset by the transform's world
				// position, and is then compared with the mouse position in screen pixels.
				Rect rect = new Rect(g.rectTransform.rect);
				rect.size *= g.transform.localScale.x;
				rect.position += (Vector2)g.rectTransform.position;
				if (rect.Contains(Input.mousePosition))
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Set to 5 after each successful selection and decremented in Update, so another selection
	/// within the next few frames is rejected.
	/// </summary>
	static int framesToSelectAbility;

	/// <summary>
	/// Null when no CharacterMoveController exists in the scene.
	/// </summary>
	public static Hero CurrentCharacter { get { return CharacterMoveController.SceneInstanceSilent == null ? null : CharacterMoveController.SceneInstance.CurrentCharacter; } }

	public static bool IsOnScreen(Vector3 worldPos)
	{
		var viewportPoint = Camera.main.WorldToViewportPoint(worldPos);
		// Inclusive bounds, so a point exactly on a screen edge counts as on screen.
		return viewportPoint.x >= 0 && viewportPoint.x <= 1 &&
			viewportPoint.y >= 0 && viewportPoint.y <= 1;
	}

	public static Vector3 ViewportToWorld(Vector3 viewport)
	{
		Ray ray = Camera.main.ViewportPointToRay(viewport);
		float dist; groundPlane.Raycast(ray, out dist);
		return ray.GetPoint(dist);
	}

	public static void AddCharacterButton(Hero character)
	{
		// Reuses the first null slot so hotkey indices of the other heroes don't shift.
		int index = characterButtons.FindIndex(ch => ch == null);
		if(index >= 0)
		{
			characterButtons[index] = character;
		}	else {
			characterButtons.Add(character);
		}
	}

	public static void RemoveCharacterButton(Hero character)
	{
	}

	public static void CharacterSelected() 
	{
		// First selectable hero other than the current one; if none exists, the overload below
		// receives null and returns false.
		Hero centerOnCharacter = characterButtons.Find(hero => hero != CharacterMoveController.SceneInstance.CurrentCharacter && hero.CanSelect);
		CharacterSelected(centerOnCharacter);
	}

	/// <summary>
	/// Returns true only when the selection actually changed. An unselectable hero is allowed only
	/// when withSound is false, as InputEnable passes. Choosing the current hero just centers the
	/// camera on it. During the framesToSelectAbility cooldown the call is rejected. Otherwise
	/// effects are turned off on the old hero and on for the new one.
	/// </summary>
	public static bool CharacterSelected(Hero character, bool withSound = true, bool characterWasAlreadySelected = false)
	{
		if (character == null || (!character.CanSelect && withSound != false))
			return false;

		if (character == CurrentCharacter && CurrentCharacter != null)
		{
			CenterCameraOnCharacter(character);
			return false;
		}

		if (framesToSelectAbility > 0)
			return false;

		if (CurrentCharacter != null)
			CurrentCharacter.Entity.SetEffectsEnabled(false, false);

		CharacterMoveController.SceneInstance.SelectCharacter(character, withSound);

		if (CurrentCharacter != null)
			CurrentCharacter.Entity.SetEffectsEnabled(true, characterWasAlreadySelected);

		// After a change the camera follows the new hero under the window regime.
		cameraRegime = cameraRegimes[typeof(WindowCameraRegime)];
		needToCenterCamera = false;
		framesToSelectAbility = 5;
		return true;
	}

	/// <summary>
	/// Moves the camera so that the ground point at screen center lies under the character, without
	/// zone clamping, and marks the centering with isCharacterDoubleClicked.
	/// </summary>
	public static void CenterCameraOnCharacter(Character character) 
	{
		isCharacterDoubleClicked = true;
		cameraRegime = cameraRegimes[typeof(WindowCameraRegime)];
		SetCameraOnWorldPos(character.transform.position);
	}

	public static void SetCameraOnWorldPos(Vector3 worldPos, bool insideZone = false)
	{
		// The vertical component is dropped so that the camera height never changes.
		var delta = worldPos - ScreenCenterWorldPos;
		delta.y = 0;
		if (insideZone)
			ShiftCamera(delta);
		else
			CameraPos += delta;
	}

	/// <summary>
	/// Clamps the target screen center to the bounding box of the current zone's border, measured
	/// in grid cells. For example, with a cell size of 2, a target x of 21 gives 10.5 cells; if
	/// xMax is 10, this becomes 20 world units, so the camera stops at 20. The point's z maps to
	/// the grid's y.
	/// </summary>
	public static void ShiftCamera(Vector3 delta)
	{
		var point = ScreenCenterWorldPos + delta;
		var pointOnGrid = new Vector2(point.x, point.z) / B.ABC.GridCellSize;
		var gridShape = R.game.world.CurrentZone.Shape.shape.border;
		var gridBounds = gridShape.GetBounds();
		pointOnGrid.x = Mathf.Clamp(pointOnGrid.x, gridBounds.xMin, gridBounds.xMax);
		pointOnGrid.y = Mathf.Clamp(pointOnGrid.y, gridBounds.yMin, gridBounds.yMax);
		delta = new Vector3(pointOnGrid.x, 0, pointOnGrid.y) * B.ABC.GridCellSize - ScreenCenterWorldPos;
		CameraPos += delta;
	}

	#endregion

	#endregion

	#region Input

	protected override void AwakeSingleton()
	{
		// Computed once from the first CanvasScaler's reference resolution (1920x1080 gives about
		// 1.78); the value is static, so later instances keep it.
		if (ResolutionRatio == 0)
		{
			var cs = FindObjectOfType<CanvasScaler>();
			var referenceResolution = cs.referenceResolution;
			ResolutionRatio = referenceResolution.x / referenceResolution.y;
		}

		// Rebuilt on each Awake because WindowCameraRegime holds this instance for its window
		// bounds.
		cameraRegimes = new Dictionary<Type, ICameraRegime>();
		cameraRegimes[typeof(WindowCameraRegime)] = new WindowCameraRegime(this);
		cameraRegimes[typeof(CenterCameraRegime)] = new CenterCameraRegime();

		Cursor.lockState = CursorLockMode.Confined;
		WorldLayers = worldLayers;

		// Cleared so the heroes of the new scene register again through AddCharacterButton.
		characterButtons.Clear();

		HighlightedObject = null;
	}

	void Update()
	{
		RenderSettings.ambientIntensity = Mathf.Lerp(brightnessAmbientMin, brightnessAmbientMax, PlayerProfile.Brightness);
		directionalLight.intensity = Mathf.Lerp(brightnessDirectionalMin, brightnessDirectionalMax, PlayerProfile.Brightness);

		if (framesToSelectAbility > 0)
			framesToSelectAbility--;

		// Reapplied every frame, not only in Awake.
		Cursor.lockState = CursorLockMode.Confined;

		if (LoadingScreen.IsLoading || !R.game)
		{
			// Cleared so that the first frame after loading runs InputEnable again.
			isGameLoaded = false;
			if (B.worldGeneration.Editor.logCharacterMoving)
				Log.i("Character can't be moved because of LoadingScreen.IsLoading || !R.game");
			return;
		}

		if (!isGameLoaded)
		{
			// The first loaded frame only initializes and returns; the handlers start on the next
			// frame.
			InputEnable();
			isGameLoaded = true;
			if (B.worldGeneration.Editor.logCharacterMoving)
				Log.i("Character can't be moved because of !isGameLoaded && !Input.anyKey");
			return;
		}

		// Order matters: objects under the mouse are gathered before ObjectClicked uses them, and
		// ObjectClicked sets characterClicked before CharacterControl reads it.
		MouseScrolled();
		GetObjectsUnderMouse();
		ObjectClicked();
		CheckDoubleClick();
		CharacterControl();
		MouseClicked();
		SetLightIntensity();
		SeeThrough();
		EscHandle();
        MouseDragHandle();

		// With keys locked, camera movement, including drag and edge panning, hero hotkeys and
		// window shortcuts are all skipped.
		if (!GamePanel.SceneInstance.LockedKeys)
		{
			CenterCameraOnCharacter();
			CameraMove();
			CharButtonClicked();
			GamePanelInput();
		}
	}

	void OnLevelWasLoaded(int level)
	{
		// Loading scene 0 destroys this controller at once.
		if (level == 0)
			DestroyImmediate(gameObject);
	}

	void EscHandle()
	{
		bool blokerIsWorking = false;
		var esc = Input.GetKeyDown(KeyCode.Escape) || GetKeyDown(PlayerProfile.Keys.Menu);
		if (esc)
		{
			// Any object named "Blocker" counts as an open dropdown list. Esc then hides every
			// Dropdown and does not open the menu.
			blokerIsWorking = GameObject.Find("Blocker");
			if (blokerIsWorking)
			{
				var dropDowns = FindObjectsOfType<Dropdown>();
				dropDowns.ForEach(dd => dd.Hide());
			}
		}
		var inventoryOpen = GamePanel.SceneInstance.CurrentWindow != null;
		if (esc)
		{
			// With no window open, or with the in-game menu already showing, Esc shows the menu
			// and stops here. Otherwise, with a window open, the window gets its back action.
			if (!inventoryOpen || GamePanel.SceneInstance.IsInGameMenuShown())
			{
				if (!blokerIsWorking)
				{
					GamePanel.SceneInstance.ShowInGameMenu();
					return;
				}
			}
		}
		if (esc)
		{
			if (inventoryOpen)
				GamePanel.SceneInstance.CurrentWindow.OnBackButton();
		}
	}

	/// <summary>
	/// Non-null while a rotation runs; GamePanelInput starts no new rotation until it is cleared at
	/// the end of RotateAround.
	/// </summary>
	Coroutine rotateAroundCoroutine;
	IEnumerator RotateAround(float angleDelta)
	{
		// The saved world angle changes at once, so InputEnable can reapply the full turn after a
		// reload even if this coroutine is interrupted.
		R.game.world.CameraRotationAngle += angleDelta;
		float time = 0, angle = 0;
		if (OnCameraRotate != null && !LockCameraMove)
		{
			// Target yaw, wrapped into 0..360 for OnCameraRotate; for example, a yaw of 300 plus
			// 90 reports 30.
			float rotateAngle = Camera.main.transform.eulerAngles.y + angleDelta;
			if (rotateAngle < 0)
				rotateAngle += 360;
			if (rotateAngle > 360)
				rotateAngle -= 360;
			OnCameraRotate(rotateAngle);
		}

		while (time != 1.0f)
		{
			// Normalized time advances by unscaled time, so rotation still runs while the game is
			// paused. MoveTowards lands exactly on 1.0, which ends the loop.
			float newTime = Mathf.MoveTowards(time, 1.0f, Time.unscaledDeltaTime * 1.0f / cameraRotationTime);
			float newAngle = EasingFunctions.Function(cameraEasingFunction, newTime, 0.0f, angleDelta, 1.0f);
			if (!LockCameraMove)
				Camera.main.transform.RotateAround(ScreenCenterWorldPos, Vector3.up, newAngle - angle);
			angle = newAngle;
			time = newTime;
			yield return null;
		}
		this.rotateAroundCoroutine = null;
	}

	void GamePanelInput()
	{
		if (LoadingScreen.Instance.gameObject.activeInHierarchy)
		{
			return;
		}

		GamePanel gamePanel = GamePanel.SceneInstance;
		ControlModal currentControlWindow = null;

		// Pressing any window key first closes the open window and remembers it. Pressing the key
		// of that same window therefore only closes it, while a different key opens its own
		// window. BioWindow is disabled rather than remembered.
		if (GetKeyDown(PlayerProfile.Keys.Inventory) || GetKeyDown(PlayerProfile.Keys.Minimap) || GetKeyDown(PlayerProfile.Keys.Tools))
		{
			if (gamePanel.CurrentWindow != null)
			{
				if (gamePanel.CurrentWindow is BioWindow)
				{
					((BioWindow)gamePanel.CurrentWindow).EnableBioWindow(false);
				}
				else
				{
					currentControlWindow = gamePanel.CurrentWindow;
					gamePanel.CurrentWindow.OnBackButton();
				}
			}
		}
		if (GetKeyDown(PlayerProfile.Keys.Inventory) && !(currentControlWindow is CommonInventory))
		{
			gamePanel.ShowInventory();
		}
		if (GetKeyDown(PlayerProfile.Keys.RotateRight) && rotateAroundCoroutine == null)
		{
			// Quarter turns; cameraRotationInverted swaps the direction of both keys.
			rotateAroundCoroutine = StartCoroutine(RotateAround(90 * (!cameraRotationInverted ? 1 : -1)));
		}
		if(GetKeyDown(PlayerProfile.Keys.RotateLeft) && rotateAroundCoroutine == null)
		{
			rotateAroundCoroutine = StartCoroutine(RotateAround(-90 * (!cameraRotationInverted ? 1 : -1)));
		}
		if (GetKeyDown(PlayerProfile.Keys.Tools) && !(currentControlWindow is ToolsWindow))
		{
			gamePanel.ShowToolsWindow();
		}
		if ( GetKeyDown(PlayerProfile.Keys.Minimap) && !(currentControlWindow is MapWindow))
		{
			gamePanel.ShowMap();
		}
		if (GetKeyDown(PlayerProfile.Keys.Log) && gamePanel.CurrentWindow == null)
		{
			cursorOnGameLog = false;
			gamePanel.OpenCloseLog();
		}
		if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) && (Input.GetKeyDown(KeyCode.R)))
			gamePanel.RestartGame();
		if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
			GamePanel.SceneInstance.ShowGraphic(null);
		if (GetKeyDown(PlayerProfile.Keys.Pause))
			GamePanel.SceneInstance.SwitchActivePause();
	}

	/// <summary>
	/// Перемещает Gameobject GetObjectUnderMouse через кот. видно курсор.
	/// </summary>
	void SeeThrough()
	{
		if (mouseSeeThroughObject != null)
			mouseSeeThroughObject.transform.position = MouseWorldPos;
	}

	void InputEnable()
	{
		// No hero is selected yet on a fresh load: squad fields are loaded, the saved rotation
		// angle is applied to the camera, and OnCameraSet is raised.
		if (CurrentCharacter == null)
		{
			R.game.world.squad.Characters.ForEach(c => c.LoadFields());

			Camera.main.transform.RotateAround(ScreenCenterWorldPos, Vector3.up, R.game.world.CameraRotationAngle);
			if (OnCameraSet != null)
				OnCameraSet();
		}

		var prevCharacter = CurrentCharacter;
		var startWithDefCharacter = false;
		if (prevCharacter == null || !prevCharacter.isActiveAndEnabled)
		{
			// SingleOrDefault throws if more than one hero is flagged; with none flagged, the
			// first selectable button is used, and First throws when there is no selectable
			// button.
			var cameraFocusHeroEntity = R.game.world.squad.Heroes.SingleOrDefault(hero => hero.IsThisSelected);
			startWithDefCharacter = cameraFocusHeroEntity != null;
			prevCharacter = (cameraFocusHeroEntity == null ? characterButtons.First(hero => hero.CanSelect) : (Hero)cameraFocusHeroEntity.Instance);
		}
		// withSound false lets the hero be selected even if CanSelect is false.
		CharacterSelected(prevCharacter, false, startWithDefCharacter);

		CenterCameraOnCharacter(prevCharacter);
		characterButtons.ForEach(hero => hero.StartTask());
		CameraStartPos = CameraPos;
		// CameraStartPos is stored after centering on the hero, optionally moved toward
		// worldCenterPos.
		if (worldCenterPos != Vector3.zero)
		{
			var addMove = worldCenterPos - ScreenCenterWorldPos;
			addMove.y = 0;
			CameraStartPos += addMove;
		}

		clickPos = MouseWorldPos;
		clickedMousePos = Input.mousePosition;
		// The first call captures the light's current intensity; later calls restore the stored
		// value.
		currentLightIntensity = (!currentLightIntensity.HasValue ? directionalLight.intensity : currentLightIntensity.Value);
		directionalLight.intensity = currentLightIntensity.Value;

		if (R.game.world.isCurrentZoneAlienShip)
		{
			R.game.world.squad.Heroes.ForEach(hero => 
			{
				hero.Instance.NotifyToSwitchOnOffFlashlight(hero.CurrentRoom, true);
			});
		}

		if (OnInputEnabled != null)
			OnInputEnabled();
	}	

	bool IsDragged {
		get {
			// The threshold is squared pixels, so the default 100 means more than 10 pixels from
			// the press point.
			return IsMouseButtonPressed && ((Input.mousePosition - StartDragPosition).sqrMagnitude > dragThresholdSqr);
		}
	}

    [SerializeField]
    float dragThresholdSqr = 100f;

    Vector3 StartDragPosition;

    bool IsMouseButtonPressed = false;

    /// <summary>
    /// Runs after ObjectClicked in Update, so on the release frame ObjectClicked still sees the
    /// button as pressed and can measure the drag.
    /// </summary>
    void MouseDragHandle() {
        if (!IsMouseButtonPressed && Input.GetMouseButtonDown( 0 )) {
            IsMouseButtonPressed = true;
            StartDragPosition = Input.mousePosition;
        } else if (IsMouseButtonPressed && Input.GetMouseButtonUp( 0 )) {
            IsMouseButtonPressed = false;
        }
    }

	void MouseScrolled()
	{
		if (cursorOnGameLog || GamePanel.IsGamePaused)
		{
			return;
		}
		float dir = Input.GetAxis("Mouse ScrollWheel");
		if (OnCameraScroll != null && dir != 0)
		{
			OnCameraScroll(dir);
		}
		// Zoom is called every frame, even with a zero scroll; only the event is limited to
		// non-zero input.
		UniqueCamera.Instance.Zoom(dir);
	}

	/// <summary>
	/// Maps input x to camera right and input z to camera up, both flattened onto the ground and
	/// normalized. For a camera pitched downward, transform.up leans toward the view direction, so
	/// z pans away from the viewer.
	/// </summary>
	static Vector3 ToScroll(Vector3 dir)
	{
		var right = Camera.main.transform.right;
		right.y = 0;
		right.Normalize();
		var forward = Camera.main.transform.up;
		forward.y = 0;
		forward.Normalize();
		return right * dir.x + forward * dir.z;
	}

	void CameraMove()
	{		
		if (LockCameraMove)
        {
            return;
        }
		Vector3 result = Vector3.zero;
		Vector3 result2 = Vector3.zero;
		result2.x = GetAxis(PlayerProfile.Keys.ScrollLeft, PlayerProfile.Keys.ScrollRight) * cameraControlHorizontalSpeed;
		result2.z = GetAxis(PlayerProfile.Keys.ScrollDown, PlayerProfile.Keys.ScrollUp) * cameraControlVerticalSpeed;
		// Scaled by unscaled delta time, so key panning speed is in units per second and ignores
		// time scale.
		result += ToScroll(result2) * Time.unscaledDeltaTime;
		// Any key pan hands control back to the window regime.
		if (result2.magnitude > 0)
			cameraRegime = cameraRegimes[typeof(WindowCameraRegime)];

		if (IsInventoryOpen)
			clickPos = MouseWorldPos;

		if (!isGameLoaded || IsGameStopped)
			return;

		bool manualControl = IsManualControl;
		// True only on frames where the button is held but was neither pressed nor released, so
		// press and release frames never pan.
		bool mouse0Stay = Input.GetMouseButton(0) && !(Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0));
		bool mouse1Stay = Input.GetMouseButton(1) && !(Input.GetMouseButtonDown(1) || Input.GetMouseButtonUp(1));
		if (IsMouseOnUI && !GamePanel.ActivePause && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)))
		{
			IsMouseClickedUIStatic = true;
			clickPos = MouseWorldPos;
		}
		else if (!mouse0Stay && !mouse1Stay)
		{
			IsMouseClickedUIStatic = false;
		}

		if ((mouse0Stay || mouse1Stay) && !IsInventoryOpen && !(IsMouseClickedUIStatic))
		{
			isMouseMove = true;
			// Moves the camera by the offset between the pressed ground point and the one now
			// under the cursor, which keeps the grabbed point under the cursor. Because the camera
			// moves by exactly this offset, clickPos stays valid for the next frame.
			var deltaScreenPos = clickPos - new Vector3(MouseWorldPos.x, 0, MouseWorldPos.z);
			manualControl = true;
			result += deltaScreenPos;
		}
		else
		{
			Vector3 edgeResult = Vector3.zero;
			// The x inset is divided by ResolutionRatio; for example, 0.05 on a 1920x1080 screen
			// with a 16/9 reference gives 54 pixels on both axes.
			screenLeftBottom = Camera.main.ViewportToScreenPoint(new Vector2(0 + distFromEdgeOfScreen / ResolutionRatio, 0 + distFromEdgeOfScreen));
			screenRightTop = Camera.main.ViewportToScreenPoint(new Vector2(1 - distFromEdgeOfScreen / ResolutionRatio, 1 - distFromEdgeOfScreen));
			
			MouseScreenClampPos = CalculateCursorClampPos(ref edgeResult);
			edgeResult.x *= cameraControlHorizontalSpeed;
			edgeResult.z *= cameraControlVerticalSpeed;

			var isMouseOnScreen = new Rect(0, 0, Screen.width, Screen.height);
			// Edge scrolling stops when the cursor leaves the window or rests on a registered
			// graphic; the event then reports a zero vector.
			if (!isMouseOnScreen.Contains(Input.mousePosition) || IsMouseOnGraphicToHideArrow)
				edgeResult = Vector3.zero;
			if (OnMouseNearEdge != null)
				OnMouseNearEdge(edgeResult);
			edgeResult = ToScroll(edgeResult) * Time.unscaledDeltaTime;
			result += edgeResult;
		}

		// Any movement switches to the window regime unless manual control is set; with no
		// movement the current regime stays.
		cameraRegime = (result == Vector3.zero) || IsManualControl ? cameraRegime : cameraRegimes[typeof(WindowCameraRegime)];
		if (cameraRegime == cameraRegimes[typeof(WindowCameraRegime)])
			isCharacterDoubleClicked = false;
		// Called every frame, even with a zero result, so the window regime keeps the walking hero
		// inside its window.
		cameraRegime.MoveCamera(result);
		isMouseMove = false;
	}

	void ObjectClicked()
	{	
		characterClicked = false;
		// Runs only on a left release with objects gathered, keys unlocked and the cursor off UI.
		if (!Input.GetMouseButtonUp(0) || ObjectsUnderMouse == null || GamePanel.SceneInstance.LockedKeys)
			return;
		if (IsMouseOnUI)
		{
			return;
		}

        // A drag never selects a hero. The first registered hero under the cursor that is not
        // highlighted by its Locator, or that has an active task, is selected, and the loop stops
        // at it.
        if (!IsDragged) {
            for (int i = 0; i < ObjectsUnderMouse.Count; i++) {
                var character = ObjectsUnderMouse[i].GetComponent<Hero>();
                if (!characterButtons.Contains(character))
                    continue;
                characterClicked = character != null && (!character.Locator.IsHighlighted || character.Locator.HasActiveTask);
                if (characterClicked) {
                    if (character != CurrentCharacter) {
                        CharacterSelected(character);
                    }
                    break;
                }
            }
        }
		// The highlighted object receives the click whether or not the mouse was dragged.
		if (HighlightedObject != null)
			HighlightedObject.Click();
	}

	void CheckDoubleClick()
	{
		isDoubleClick = false;
		if (Input.GetMouseButtonDown(0))
		{
			// Compares with the previous press, so presses at 10.0 and 10.3 with a 0.4 window
			// count as a double click; a third press at 10.6 counts again.
			isDoubleClick = Time.unscaledTime - clickedTimeForCheckDoubleClick < timeToCheckDoubleClick;
			clickedTimeForCheckDoubleClick = Time.unscaledTime;
			if (OnDoubleClick != null && isDoubleClick)
				OnDoubleClick();
		}
	}

	void GetObjectsUnderMouse()
	{
		var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		var hits = Physics.RaycastAll(ray);
		ObjectHighlight objectHighLight = null;
		float pointDist = 0;
		foreach (var hit in hits)
		{
			var highlight = hit.transform.gameObject.GetComponent<ObjectHighlight>();
			if (highlight != null && highlight.isActiveAndEnabled)
			{
				// A character highlight wins at once, or the holder's highlight if the character
				// is carried. RaycastAll does not sort hits, so the first character in the array
				// is taken.
				if (highlight is CharacterHighlight)
				{
					var character = highlight.GetComponent<Character>();
					objectHighLight = character.Carried != null ? character.Carried.Holder.InstanceGameObject.GetComponent<ObjectHighlight>() : highlight;
					break;
				}
				// Other objects compete by how close their bounds center lies to the ray.
				var dist = hit.collider.bounds.center.Distance(ray);
				if (objectHighLight == null || pointDist > dist)
				{
					pointDist = dist;
					objectHighLight = highlight;
				}
			}
		}
		if (HighlightedObject != objectHighLight)
			HighlightedObject = objectHighLight;

		ObjectsUnderMouse = hits.Select(hit => hit.transform.gameObject).ToList();
		HitsUnderMouse = hits;
	}

	void CenterCameraOnCharacter()
	{
		if (GetKey(PlayerProfile.Keys.CenterCharacter))
		{
			// While the key is held this runs every frame; for the current hero CharacterSelected
			// only recenters the camera.
			CharacterSelected(CurrentCharacter, true);
		}
	}

	void CharButtonClicked()
	{
		for (int i = 0; i < characterButtons.Count; i++)
		{
			var character = characterButtons[i];
			// Button index 0 maps to key Hero1, index 1 to Hero2, and so on; Enum.Parse throws if
			// no member has that name.
			string keyString = "Hero" + (i + 1).ToString();
			PlayerProfile.Keys currentKey = (PlayerProfile.Keys)Enum.Parse(typeof(PlayerProfile.Keys), keyString);
			bool keyPressed = GetKeyDown(currentKey);
			bool characterNotMine = keyPressed && character != CurrentCharacter;
			if (GetKeyDown(currentKey))
			{
				// Stays true until the next press of this key, and the GetKey check below limits
				// its effect to while the key is held, so a double press keeps the camera on the
				// current hero.
				charDoubleButton = (character == CurrentCharacter && Time.unscaledTime - clickedTimeForCheckDoubleButton < timeToCheckDoubleClick);
				clickedTimeForCheckDoubleButton = Time.unscaledTime;
			}

			if (characterNotMine || (charDoubleButton && GetKey(currentKey)))
			{
				CharacterSelected(character);
				return;
			}
		}

		if (GetKeyDown(PlayerProfile.Keys.NextHero))
		{
			var canSelectCharacterButtons = characterButtons.FindAll(h => h.CanSelect);
			var currentCharacterIndex = canSelectCharacterButtons.IndexOf(CurrentCharacter);
			// Wraps around the selectable heroes: with three, current index 2 gives (2 + 1) % 3 =
			// 0. A current hero that is not selectable has index -1, so the next is index 0.
			var nextCharacter = canSelectCharacterButtons[(currentCharacterIndex + 1) % canSelectCharacterButtons.Count];
			if (CharacterSelected(nextCharacter))
			{
				CenterCameraOnCharacter(nextCharacter);
			}
		}
	}

	void CharacterControl()
	{
		if (CurrentCharacter == null || characterClicked)
		{
			if (B.worldGeneration.Editor.logCharacterMoving)
				Log.i("CharacterControl not working because of CurrentCharacter == null || characterClicked");
			return;
		}

		Vector3 result = Vector3.zero;
		result.x = GetAxis(PlayerProfile.Keys.ScrollLeft, PlayerProfile.Keys.ScrollRight);
		result.z = GetAxis(PlayerProfile.Keys.ScrollDown, PlayerProfile.Keys.ScrollUp);
		// Diagonal key input is clamped to length 1.
		result = Vector3.ClampMagnitude(result, 1);

		arrowsPressed = result != Vector3.zero;

		if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
		{
			clickPos = MouseWorldPos;
			clickedMousePos = Input.mousePosition;
		}

		CharacterEntity entity = CharacterMoveController.SceneInstance.CurrentCharacter.Entity;

		// An entity that changes the camera rect to a zero size allows move orders even when the
		// mouse moved between press and release.
		var cameraRectFellSubAndNotNotify = entity.ChangeCameraRect && entity.CameraRect.size == Vector2.zero;
		var mouseUp = Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1);
		if (mouseUp)
		{
			if (cameraRectFellSubAndNotNotify || IsCameraOnSamePos)
			{
				// A move order needs the cursor in the game, the game running, no
				// contour-highlighted non-NPC object under the cursor, and no click just consumed
				// by the lore window.
				if (!IsMouseOutOfGame && !IsGameStopped && !(highlightedObject is ContourHighlighter && ((ContourHighlighter)HighlightedObject).IsContourOn && highlightedObject.GetComponent<NPC>() == null) && LoreWindowUI.justClicked == false)
				{
					CharacterMoveController.SceneInstance.SetCharacterTarget(MouseWorldPos);
					if(isCharacterDoubleClicked)
						cameraRegime = cameraRegimes[typeof(WindowCameraRegime)];
				}
				else
				{
					if (B.worldGeneration.Editor.logCharacterMoving)
						Log.i("Button click but character not moving because of :" +
						(IsMouseOutOfGame ? " IsMouseOutOfGame" : string.Empty) +
						(IsGameStopped ? " IsGameStopped" : string.Empty) +
						(highlightedObject is ContourHighlighter && ((ContourHighlighter)HighlightedObject).IsContourOn && highlightedObject.GetComponent<NPC>() == null ? " isContourOn" : string.Empty) +
						(LoreWindowUI.justClicked == true ? " LoreWindowUI.justClicked" : string.Empty));
				}
			}
			else if (B.worldGeneration.Editor.logCharacterMoving)
				Log.i("Button click but character not moving because of notCheckSamePos and IsCameraOnSamePos is false");
		}

		// Cleared on every release after the check, so a click taken by the lore window blocks
		// exactly one move order.
		if (mouseUp)
			LoreWindowUI.justClicked = false;
		arrowsPressedOnLastFrame = arrowsPressed;

		// Places the camera 100 units back along its own view direction from the bone, overriding
		// the regime each frame (still subject to LockCameraMove).
		if (entity.focusCameraOnBone != null)
			CameraPos = entity.focusCameraOnBone.transform.position - Camera.main.transform.forward * 100f;
	}

	Vector3 CalculateCursorClampPos(ref Vector3 result)
	{
		// rightBottom and topRight are the inner rectangle's lower-left and upper-right corners;
		// topLeft and rightTop are the other two. Each radius is the gap between the inner and
		// outer rectangles on one axis.
		Vector2 rightBottom = Camera.main.ViewportToScreenPoint(new Vector2(0 + distFromPointToTurnArrow / ResolutionRatio, 0 + distFromPointToTurnArrow));
		Vector2 topRight = Camera.main.ViewportToScreenPoint(new Vector2(1 - distFromPointToTurnArrow / ResolutionRatio, 1 - distFromPointToTurnArrow));
		Vector2 topLeft = new Vector2(rightBottom.x, topRight.y);
		Vector2 rightTop = new Vector2(topRight.x, rightBottom.y);
		var radiusX = Mathf.Abs(screenLeftBottom.x - rightBottom.x);
		var radiusY = Mathf.Abs(screenLeftBottom.y - rightBottom.y);
		var sqrMagnitudeNorm = radiusX < radiusY ? radiusX * radiusX : radiusY * radiusY;
		var mousPos = (Vector2)Input.mousePosition;

		// In each corner zone beyond the inner corner, a cursor farther from it than the smaller
		// radius is clamped onto the ellipse around that corner. For example, on 1920x1080 with
		// insets of 54 and 108 pixels, the cursor at (1900,1060) lies about 124 pixels from
		// (1812,972), past the 54 radius.
		if (mousPos.x > topRight.x && mousPos.y > topRight.y)
		{
			if ((mousPos - topRight).sqrMagnitude > sqrMagnitudeNorm)
				return CalculatePosOnCirclePoint(topRight, mousPos, radiusX, radiusY, ref result);
		}
		if (mousPos.x > rightTop.x && mousPos.y < rightTop.y)
		{
			if ((mousPos - rightTop).sqrMagnitude > sqrMagnitudeNorm)
				return CalculatePosOnCirclePoint(rightTop, mousPos, radiusX, radiusY, ref result);
		}
		if (mousPos.x < rightBottom.x && mousPos.y < rightBottom.y)
		{
			if ((mousPos - rightBottom).sqrMagnitude > sqrMagnitudeNorm)
				return CalculatePosOnCirclePoint(rightBottom, mousPos, radiusX, radiusY, ref result);
		}
		if (mousPos.x < topLeft.x && mousPos.y > topLeft.y)
		{
			if ((mousPos - topLeft).sqrMagnitude > sqrMagnitudeNorm)
				return CalculatePosOnCirclePoint(topLeft, mousPos, radiusX, radiusY, ref result);
		}
		// Outside the corner arcs each axis scrolls by +1 or -1 once the cursor reaches the outer
		// rectangle, and the returned position is clamped into it.
		result += new Vector3(mousPos.x >= screenRightTop.x ? 1 : 0, 0, mousPos.y >= screenRightTop.y ? 1 : 0);
		result += new Vector3(mousPos.x <= screenLeftBottom.x ? -1 : 0, 0, mousPos.y <= screenLeftBottom.y ? -1 : 0);
		mousPos.x = Mathf.Clamp(mousPos.x, screenLeftBottom.x, screenRightTop.x);
		mousPos.y = Mathf.Clamp(mousPos.y, screenLeftBottom.y, screenRightTop.y);
		return mousPos;
	}

	Vector2 CalculatePosOnCirclePoint(Vector2 center, Vector2 mousePos, float radiusX, float radiusY, ref Vector3 result)
	{
		var angle = MathfExt.AngleLineToHorizontal(mousePos, center);
		var radgreeAngle = angle * Mathf.Deg2Rad;
		// Adds a unit vector for the arc angle, given in degrees and converted to radians, so that
		// corner scrolling follows the cursor's direction from that corner.
		result += new Vector3(Mathf.Cos(radgreeAngle), 0, Mathf.Sin(radgreeAngle));
		var clampPos = center.GetPointOnCircle(angle, radiusX, radiusY);
		return clampPos;
	}

	void SetLightIntensity()
	{
		// Shift+N raises the light and Shift+M lowers it (N wins if both are held); the result is
		// stored for InputEnable to restore.
		if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) && ((Input.GetKey(KeyCode.N)) || (Input.GetKey(KeyCode.M))))
		{
			if (Input.GetKey(KeyCode.N))
			{
				directionalLight.intensity += intensityChangeValue;
				currentLightIntensity = directionalLight.intensity;
			}
			else if (Input.GetKey(KeyCode.M))
			{
				directionalLight.intensity -= intensityChangeValue;
				currentLightIntensity = directionalLight.intensity;
			}
		}
	}

	void MouseClicked()
	{
		if (Input.GetMouseButtonDown(0))
		{
			if (OnMouseClicked != null)
				OnMouseClicked();
		}
	}

	static Dictionary<PlayerProfile.Keys, PlayerProfile.TwoKeyCode> privateKeys;
	public static Dictionary<PlayerProfile.Keys, PlayerProfile.TwoKeyCode> keys
	{
		get
		{
			// Bindings load from PlayerProfile on first access. Setting null makes the next read
			// load them again.
			if (privateKeys == null)
				privateKeys = PlayerProfile.GetKeys();
			return privateKeys;
		}
		set
		{
			privateKeys = value;
		}
	}

	PlayerProfile.TwoKeyCode GetKeyCode(PlayerProfile.Keys key)
	{
		PlayerProfile.TwoKeyCode val;
		// An unbound key logs an error and returns null, which GetKey, GetKeyDown and GetKeyUp
		// treat as not pressed.
		if (keys.TryGetValue(key, out val))
			return val;
		Log.e("Unknown key id: " + key);
		return null;
	}

	bool GetKey(PlayerProfile.Keys key)
	{
		PlayerProfile.TwoKeyCode val = GetKeyCode(key);
		return val != null && (Input.GetKey(val.primary) || Input.GetKey(val.secondary));
	}

	bool GetKeyDown(PlayerProfile.Keys key)
	{
		PlayerProfile.TwoKeyCode val = GetKeyCode(key);
		return val != null && (Input.GetKeyDown(val.primary) || Input.GetKeyDown(val.secondary));
	}

	bool GetKeyUp(PlayerProfile.Keys key)
	{
		PlayerProfile.TwoKeyCode val = GetKeyCode(key);
		return val != null && (Input.GetKeyUp(val.primary) || Input.GetKeyUp(val.secondary));
	}

	float GetAxis(PlayerProfile.Keys dec, PlayerProfile.Keys inc)
	{
		// Gives 1 for inc alone, -1 for dec alone, and 0 when both or neither are held.
		return (GetKey(inc) ? 1 : 0) - (GetKey(dec) ? 1 : 0);
	}

	#endregion

	#region Camera Classes

	interface ICameraRegime
	{
		void MoveCamera(Vector3 result);
	}

	class WindowCameraRegime : ICameraRegime
	{
		readonly InputController controller;

		public WindowCameraRegime(InputController ic)
		{
			controller = ic;
		}

		/// <summary>
		/// Places the hero where it would appear after the pending shift. Its offset from the
		/// center is clamped to the window, and the camera moves by the overshoot plus the shift
		/// itself, clamped to the zone. For example, with max.x 0.2 and a predicted x of 0.8, the
		/// hero is pulled back to 0.7.
		/// </summary>
		public void MoveCamera(Vector3 result)
		{
			var currentChar = CharacterMoveController.SceneInstance.CurrentCharacter;
			if (currentChar == null)
			{
				return;
			}
			// With camera drag disabled on the hero's entity, the camera does not move at all in
			// this regime.
			if (currentChar.Entity.disableCameraDrag)
			{
				return;
			}
			var pos = currentChar.transform.position;
			pos.y = 0;
			var posInViewPort = Camera.main.WorldToViewportPoint(pos - result);
			var clampShiftInVp = Vector3.zero;
			var min = controller.cameraWindowMin;
			var max = controller.cameraWindowMax;
			if (currentChar.Entity.ChangeCameraRect)
			{
				var rect = currentChar.Entity.CameraRect;
				min = rect.min;
				max = currentChar.Entity.CameraRect.max;
			}
			clampShiftInVp.x = Mathf.Clamp(posInViewPort.x - 0.5f, min.x, max.x) + 0.5f;
			clampShiftInVp.y = Mathf.Clamp(posInViewPort.y - 0.5f, min.y, max.y) + 0.5f;
			var pointWorld = InputController.ViewportToWorld(posInViewPort);
			var pointWorldClamped = InputController.ViewportToWorld(clampShiftInVp);
			var delta = pointWorld - pointWorldClamped + result;
			InputController.ShiftCamera(delta);
		}
	}

	class CenterCameraRegime : ICameraRegime
	{
		/// <summary>
		/// Ignores the requested shift and recenters on the current hero on every call.
		/// </summary>
		public void MoveCamera(Vector3 result)
		{
			var currentChar = CharacterMoveController.SceneInstance.CurrentCharacter;
			if (currentChar == null)
			{
				return;
			}
			InputController.SetCameraOnWorldPos(currentChar.transform.position);
		}
	}
	
	class ManualCameraRegime : ICameraRegime
	{
		readonly float sensitivity;

		public ManualCameraRegime(float sensitivity)
		{
			this.sensitivity = sensitivity;
		}

		public void MoveCamera(Vector3 result)
		{
			// A drag delta is already a flat world offset; other input is turned by the camera's
			// rotation. The height is dropped either way.
			Vector3 shift;
			if (isMouseMove)
				shift = result * sensitivity;
			else
				shift = Camera.main.transform.rotation * result * sensitivity;
			shift.y = 0;
			InputController.CameraPos += shift;
		}
	}

	#endregion
}
