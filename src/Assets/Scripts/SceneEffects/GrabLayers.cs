/*
 * Captures diorama layers to PNG files one at a time. After a delay it hides every layer and grabs
 * the sky alone. It then clears to transparent black and, for each layer in turn, shows only that
 * layer and saves one image, or an opaque image followed by an additive one when the layer has a
 * DioramaLayer. GrabFrame renders the camera into a render texture at the scaled resolution and
 * writes the result.
 */
using UnityEngine;
using System.Collections;
using System.IO;


public class GrabLayers : MonoBehaviour
{
    public GameObject[] m_layers;
    public Camera m_camera;
    public int resWidth;
    public int resHeight;
    public float scale;

    void Start()
    {
        StartCoroutine(GrabFrames());
    }

    IEnumerator GrabFrames()
    {
        // Each 0.25 s wait separates a visibility change from the grab that follows it.
        yield return new WaitForSeconds(0.25f);

        DioramaLayer dl;
        foreach (GameObject g in m_layers)
        {
            dl = g.GetComponent<DioramaLayer>();
            if (dl != null)
            {
                dl.SetOpaque(false);
                dl.SetAdditive(false);
            }

            g.SetActive(false);
        }

        GrabFrame("Grab_Layer0_Sky.png");

        // From here on, empty areas clear to black with zero alpha. The sky frame above used the
        // camera's original clear settings.
        m_camera.clearFlags = CameraClearFlags.SolidColor;
        m_camera.backgroundColor = new Color(0, 0, 0, 0);

        for (int i = 0; i < m_layers.Length; i++)
        {
            yield return new WaitForSeconds(0.25f);

            // Every layer is hidden again before one is shown, so each image holds a single layer.
            for (int j=0; j<m_layers.Length; ++j)
            {
                dl = m_layers[j].GetComponent<DioramaLayer>();
                if (dl != null)
                {
                    dl.SetOpaque(false);
                    dl.SetAdditive(false);
                }

                m_layers[j].SetActive(false);
            }

            m_layers[i].SetActive(true);

            dl = m_layers[i].GetComponent<DioramaLayer>();
            if (dl == null)
            {
                 yield return new WaitForSeconds(0.25f);
                // Layers are numbered from 1 because 0 is the sky: a third entry named Hills gives
                // Grab_Layer3_Hills.png.
                GrabFrame("Grab_Layer" + (i + 1) + "_" + m_layers[i].name + ".png");
            }
            else
            {
                dl.SetOpaque(true);
                dl.SetAdditive(false);

                 yield return new WaitForSeconds(0.25f);
                GrabFrame("Grab_Layer" + (i + 1) + "_" + m_layers[i].name + "_Opaque.png");

                dl.SetOpaque(false);
                dl.SetAdditive(true);

                 yield return new WaitForSeconds(0.25f);
                GrabFrame("Grab_Layer" + (i + 1) + "_" + m_layers[i].name + "_Additive.png");
            }

        }
    }

    void GrabFrame(string filename)
    {
        // Example: 1920x1080 at scale 0.5 gives a 960x540 capture. Fractional sizes are truncated.
        int x = (int)(resWidth * scale);
        int y = (int)(resHeight * scale);

        RenderTexture rt = new RenderTexture(x, y, 32, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        m_camera.targetTexture = rt;

        TextureFormat format = TextureFormat.RGBA32;
        Texture2D screenShot = new Texture2D(x, y, format, false);
        // Render draws into rt because it is the camera's target. ReadPixels then copies from the
        // active render texture.
        m_camera.Render();
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, x, y), 0, 0);
        // Clearing both assignments returns the camera to normal output before the textures are
        // destroyed.
        m_camera.targetTexture = null;
        RenderTexture.active = null;

        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(rt);
        Destroy(screenShot);

        // A bare file name is resolved against the process's working directory.
        System.IO.File.WriteAllBytes(filename, bytes);
        Debug.Log(string.Format("Took screenshot to: {0}", filename));
    }
}
