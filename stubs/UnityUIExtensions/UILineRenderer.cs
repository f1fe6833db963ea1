// Stand-in for Unity UI Extensions' UILineRenderer (UnityEngine.UI.Extensions), as the game's
// fork has it: a UI graphic drawing lines through its points, LineThickness thick, with a sprite,
// and scaledSize, the thickness it is to have at the map's scale. Nothing is drawn here; it holds
// what it would draw.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Vector2[] m_points = new Vector2[0];
        [SerializeField] private float lineThickness = 2f;

        public float scaledSize;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Vector2[] Points
        {
            get { return m_points; }
            set { m_points = value; }
        }

        public float LineThickness
        {
            get { return lineThickness; }
            set { lineThickness = value; }
        }
    }
}
