/*
 * Colours a UI graphic's vertices by height, blending from bottomColor at the lowest vertex to
 * topColor at the highest. Text therefore gets one gradient over its whole block rather than one
 * per glyph.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[AddComponentMenu("UI/Effects/Gradient")]
public class FontVerticalGradient : BaseMeshEffect
{
    [SerializeField]
    private Color32 topColor = Color.white;

    [SerializeField]
    private Color32 bottomColor = Color.black;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        if (vh.currentVertCount == 0)
            return;

        var vertexList = new List<UIVertex>();
        // The stream is a flat triangle list, so after Clear it must be written back with
        // AddUIVertexTriangleStream.
        vh.GetUIVertexStream(vertexList);
        ModifyVertices(vertexList);
        vh.Clear();
        vh.AddUIVertexTriangleStream(vertexList);
    }

    private void ModifyVertices(List<UIVertex> vertexList)
    {
        // Получаем размеры заливаемой области
        var vertexCount = vertexList.Count;

        var bottomY = vertexList[0].position.y;
        var topY = vertexList[0].position.y;

        for (var i = 1; i < vertexCount; i++)
        {
            var y = vertexList[i].position.y;
            if (y > topY)
                topY = y;
            else if (y < bottomY)
                bottomY = y;
        }

        var uiElementHeight = topY - bottomY;

        // Вычисляем и применяем цвет каждой вершины
        for (var i = 0; i < vertexCount; i++)
        {
            var uiVertex = vertexList[i];
            // With bottom 0 and top 40, a vertex at y 10 gets t = 0.25, a quarter of the way to
            // topColor.
            uiVertex.color = Color32.Lerp(bottomColor, topColor, (uiVertex.position.y - bottomY) / uiElementHeight);
            vertexList[i] = uiVertex;
        }
    }
}
