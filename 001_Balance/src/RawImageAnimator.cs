/*
 * Plays a sprite sheet on a RawImage by moving its uvRect across a grid of frames. SetTexture
 * works out how many SizeX × SizeY cells fit across and down, and sizes the uvRect to one cell.
 * Update counts down a frame timer and advances Frame, and UpdateUVRect maps Frame to a cell,
 * counting rows from the top.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage)), ExecuteInEditMode]
public class RawImageAnimator : MonoBehaviour
{
    [SerializeField]
    private float framesPerSecond = 16;

    [SerializeField]
    private int size = 128;

    [SerializeField]
    private int sizeX;

    [SerializeField]
    private int sizeY;

    [SerializeField]
    private bool play = true;

    [SerializeField]
    private bool loop = true;

    [SerializeField]
    private bool unscaledTime;

    private int width;
    private int height;
    private float currentTime;
    private RawImage image;


    private int SizeX
    {
        // A zero per-axis size falls back to the square size.
        get { return sizeX == 0 ? size : sizeX; }
    }

    private int SizeY
    {
        get { return sizeY == 0 ? size : sizeY; }
    }

    private RawImage Image
    {
        get
        {
            if (image == null)
            {
                image = GetComponent<RawImage>();
            }

            return image;
        }
    }

    public int Frame { get; private set; }

    public int Cycles { get; private set; }

    public bool Loop
    {
        get { return loop; }
        set { loop = value; }
    }

    public bool Play
    {
        get { return play; }

        set
        {
            play = value;
            // Stopping resets Frame and Cycles; the shown cell changes only on the next
            // UpdateUVRect.
            if (!value)
            {
                Frame = 0;
                Cycles = 0;
            }
        }
    }

    public float NormalizedTime
    {
        get
        {
            var length = width * height;
            // Counts the current frame as done, so the last frame gives 1. For example, frame 7 of
            // a 4×4 sheet gives 8/16 = 0.5.
            return length != 0 ? (Frame + 1f) / length : 0;
        }

        set
        {
            value = Mathf.Clamp01(value);
            // Maps 0..1 onto frames 0..count−1; 0.5 on 16 frames gives (int)(15 × 0.5) = 7.
            Frame = (int) ((width * height - 1) * value);
        }
    }

    public Texture Texture
    {
        get { return Image.texture; }
    }

    public void SetTexture(Texture texture, float framesPerSecond = 16, bool resetFrame = true)
    {
        // The same texture is ignored so its frame is not reset.
        if (Texture == texture)
        {
            return;
        }

        SetTextureInternal(texture, framesPerSecond, resetFrame);
    }

    private void SetTextureInternal(Texture texture, float framesPerSecond = 16, bool resetFrame = true)
    {
        Image.texture = texture;
        var uv = Image.uvRect;
        // Integer division: a 512-pixel side with 128-pixel cells gives 4 columns, and a texture
        // smaller than one cell is clamped to 1.
        width = texture.width/SizeX;
        if (width < 1)
        {
            width = 1;
        }

        height = texture.height/SizeY;
        if (height < 1)
        {
            height = 1;
        }

        uv.size = new Vector2(1f/width, 1f/height);
        Image.uvRect = uv;
        this.framesPerSecond = framesPerSecond;

        if (resetFrame)
        {
            Frame = 0;
            currentTime = 0;
            Cycles = 0;
            UpdateUVRect();
        }
    }

    private void OnEnable()
    {
        if (Image.texture != null)
        {
            // Rebuilds the grid for a texture assigned in the inspector while keeping the current
            // frame.
            SetTextureInternal(image.texture, framesPerSecond, false);
        }

        if (width < 1)
        {
            width = 1;
        }

        if (height < 1)
        {
            height = 1;
        }
    }

    private void Update()
    {
        // Loops so that several frame periods passing in one update are all consumed; at 16 fps
        // each period is 0.0625 s. The cell is drawn before Frame advances, so the new frame shows
        // on the next pass.
        while (currentTime <= 0)
        {
            UpdateUVRect();
            if (Play)
            {
                if (Loop)
                {
                    // Wraps to 0; each wrap counts one finished cycle.
                    Frame = (Frame + 1)%(width*height);
                    if (Frame == 0)
                    {
                        Cycles++;
                    }
                }
                else
                {
                    // only advance frame if not already at the end of the anim
                    if (Frame + 1 < width*height)
                    {
                        Frame++;
                    }
                }
            }

            currentTime += 1f/framesPerSecond;
        }

        currentTime -= unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
    }

    private void UpdateUVRect()
    {
        // With width 4, frame 5 gives column 1 and row 1, so the position is (0.25, 1 − 0.25 −
        // 0.25 = 0.5).
        var x = Frame%width;
        // Y is flipped 
        var y = Frame/width;
        var uv = Image.uvRect;
        var size = uv.size;
        uv.position = new Vector2(size.x*x, 1.0f - uv.size.y - y*uv.size.y);
        Image.uvRect = uv;
    }
}
