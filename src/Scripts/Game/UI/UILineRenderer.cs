/*
 * Draws a scrolling line graph as a UI Graphic. AddPoint writes samples into a ring buffer sized
 * by SetNumPoints, which must run first; OnPopulateMesh then draws them oldest to newest, with x
 * at even steps and y normalised against the lowest and highest values seen. Each neighbouring
 * pair of samples becomes a thick quad, and extra quads fill the bends between them.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILineRenderer : Graphic
{
    public float LineThickness = 2;
    [SerializeField]
    Texture m_Texture;
    [SerializeField]
    Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
    public bool UseMargins;
    public Vector2 Margin;
    public float[] Points;
    public bool relativeSize;
    Vector2[] TempPoints;
    /// <summary>
    /// start is the index of the oldest sample, where drawing begins; next is where AddPoint
    /// writes, and the two move together.
    /// </summary>
    int start = 1, next = 0;
    /// <summary>
    /// Running range of every sample since SetNumPoints; it only widens, so an old peak keeps the
    /// rest of the graph squashed.
    /// </summary>
    float fmin, fmax;

    public override Texture mainTexture
    {
        get
        {
            return m_Texture == null ? s_WhiteTexture : m_Texture;
        }
    }
    /// <summary>
    /// Set the texture of this image.
    /// </summary>
    public Texture texture
    {
        get
        {
            return m_Texture;
        }
        set
        {
            if (m_Texture == value)
            {
                return;
            }

            m_Texture = value;
            SetVerticesDirty();
            SetMaterialDirty();
        }
    }



    /// <summary>
    /// UV rectangle used by the texture.
    /// </summary>
    public Rect uvRect
    {
        get
        {
            return m_UVRect;
        }
        set
        {
            if (m_UVRect == value)
            {
                return;
            }

            m_UVRect = value;
            SetVerticesDirty();
        }
    }

    public void SetNumPoints(int x)
    {
        Points = new float[x];
        start = 0;
        next = 0;
        TempPoints = new Vector2[Points.Length];
        // Spaces x evenly from 0 to (n-1)/n; with n = 4 that is 0, 0.25, 0.5, 0.75. The y values
        // are all zero here and are recomputed on each draw.
        for (int i = 0, n = TempPoints.Length, s = start; i < n; i++)
        {
            TempPoints[i].x = (float)i / n;
            TempPoints[i].y = Points[s];
            s = (s + 1) % n;
        }



        // The range starts at -1..1 and only grows, so frange is at least 2 and never zero.
        fmin = -1.0f;
        fmax = 1.0f;
    }

    public void AddPoint(float f)
    {
        Points[next] = f;
        next = (next + 1) % Points.Length;
        // After the write, next sits on the oldest remaining sample, so start follows it.
        start = next;
        SetAllDirty();

        if (f < fmin)
        {
            fmin = f;
        }
        if (f > fmax)
        {
            fmax = f;
        }


    }

    protected override void OnPopulateMesh(VertexHelper vbo)
    {
        if (Points == null || Points.Length <= 1 || TempPoints == null || TempPoints.Length == 0)
            return;

        // get the rect transform size
        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        // shift by pivot
        float offsetX = -rectTransform.pivot.x * rectTransform.rect.width;
        float offsetY = -rectTransform.pivot.y * rectTransform.rect.height;

        // Set up default, absolute drawing space
        if (relativeSize == false)
        {
            // Without relativeSize the line is laid out in a 1x1 space, though the pivot offset
            // above still uses the rect size.
            width = 1;
            height = 1;      
        }

        int l = TempPoints.Length;
        float frange = fmax - fmin;
        for (int i = 0,s = start; i < l; i++)
        {
            
            // Maps each sample into 0..1; with fmin -1 and fmax 1, a sample of 0 gives 0.5.
            TempPoints[i].y = (Points[s] - fmin) / frange;
            s = (s + 1) % l;
        }



        // Apply margin, and re-centre at new position.
        if (UseMargins)
        {
            width -= Margin.x;
            height -= Margin.y;
            offsetX += Margin.x / 2;
            offsetY += Margin.y / 2;
        }

        vbo.Clear();
        Vector2 old0 = Vector2.zero;
        Vector2 old1 = Vector2.zero;
        for (int i = 1; i < TempPoints.Length; i++)
        {
            Vector2 point0 = TempPoints[i - 1];
            Vector2 point1 = TempPoints[i];

            // Rescale (modify width by width size, height by height size), and recentre
            point0 = new Vector2(point0.x * width + offsetX, point0.y * height + offsetY);
            point1 = new Vector2(point1.x * width + offsetX, point1.y * height + offsetY);

            // Perpendicular to the segment, scaled to half the thickness, so the quad reaches
            // LineThickness/2 on each side.
            Vector2 d = new Vector2(point1.y - point0.y, point0.x - point1.x);
            d.Normalize();
            d *= LineThickness * 0.5f;

            Vector2 p0 = point0 - d;
            Vector2 p1 = point0 + d;
            Vector2 p2 = point1 + d;
            Vector2 p3 = point1 - d;

            Vector2 uv00 = new Vector2(0f, 0f);
            Vector2 uv01 = new Vector2(0f, 1f);
            Vector2 uv0h = new Vector2(.5f, 0f);
            Vector2 uv1h = new Vector2(.5f, 1f);
            Vector2 uv10 = new Vector2(1f, 0f);
            Vector2 uv11 = new Vector2(1f, 1f);

            Vector2[] uvs = new Vector2[] { uv0h, uv1h, uv1h, uv0h };

            // From the second segment on, a quad joins the previous segment's far edge to this
            // one's near edge.
            if (i > 1)
            {
                vbo.AddUIVertexQuad(SetVbo(vbo, new Vector2[] { old0, old1, p0, p1 }, uvs));
            }

            // The first and last segments take the outer halves of the texture in u as end caps;
            // inner ones sample only the centre column.
            if (i == 1)
            {
                uvs = new Vector2[] { uv00, uv01, uv1h, uv0h };
            }
            else if (i == TempPoints.Length - 1)
            {
                uvs = new Vector2[] { uv0h, uv1h, uv11, uv10 };
            }

            vbo.AddUIVertexQuad(SetVbo(vbo, new Vector2[] { p0, p1, p2, p3 }, uvs));
            old0 = p2;
            old1 = p3;
        }
    }

    protected UIVertex[] SetVbo(VertexHelper vbo, Vector2[] vertices, Vector2[] uvs)
    {
        UIVertex[] vbo2 = new UIVertex[4];
        for (int i = 0; i < vertices.Length; i++)
        {

            UIVertex v = UIVertex.simpleVert;
            v.color = color;
            v.position = vertices[i];
            v.uv0 = uvs[i];
            vbo2[i] = v;
        }

        return vbo2;
    }
}
