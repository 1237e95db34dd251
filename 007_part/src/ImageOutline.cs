using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class ImageOutline : BaseMeshEffect
{
    [Range(0f, 1f)]
    public float GlowWidth = 0.15f;                                    //The outside glow width    
    [Range(0f, 1f)]
    public float CornerRadius = 0.0f;                                   //The glows corner roundness, 0 = square corner, 1 = full round
    [Range(0f, 0.25f)]
    public float BorderWidth = 0.0f;                                    //The border width
    [Range(0f, 2f)]
    public float Intensity = 1f;                                        //The colour multiplyer intensity for the glow
    public bool UseCustomColor = false;                                 //Use the custom glow colour instead of the image colour
    public bool UseCustomBorderColor = false;                           //Use the custom border colour instead of the image colour
    public Color Color;
    public Color BorderColor;
    [Range(0f, 1f)]
    public float OverrideImageAlpha = 1f;                               //The alpha value of the colour of the image
    [Range(-1f, 1f)]
    public float GradientSize;                                          //Offset the gradient of the border
    public Color GradientColor;                                         //The gradient colour

    Image _image;                                                       //The image that this effect will be applied to    
    Color _prevImageColor;                                              //The last seen image colour


    /// <summary>
    /// Prefers the material actually used for drawing, which may differ from the assigned one under
    /// masking.
    /// </summary>
    public Material GlowMat
    {
        get { return _image.materialForRendering ? _image.materialForRendering : _image.material; }
    }



    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateShaderValues();
    }
    protected override void Awake()
    {
        base.Awake();

        ResetMat();


        UpdateShaderValues();
    }
    /// <summary>
    /// Each instance gets its own material so shader values set here do not leak to other images.
    /// </summary>
    void ResetMat()
    {
        _image = GetComponent<Image>();
        var mat = new Material(Shader.Find("Custom/UIBorderGlow"));
        _image.material = mat;
        _image.material.hideFlags = HideFlags.None;
    }


    public void UpdateShaderValues()
    {
        // Awake may not have run yet in edit mode under ExecuteAlways, so the material is created
        // on demand.
        if (_image == null) ResetMat();

        _image.materialForRendering.SetColor("_OutlineColor", UseCustomColor ? Color : _image.color);
        _image.materialForRendering.SetColor("_BorderColor", UseCustomBorderColor ? BorderColor : _image.color);
        _image.materialForRendering.SetColor("_GradientColor", GradientColor);
        _image.materialForRendering.SetFloat("_OutlineWidth", GlowWidth);
        _image.materialForRendering.SetFloat("_BorderWidth", BorderWidth);
        _image.materialForRendering.SetFloat("_OutlineIntensity", Intensity);
        _image.materialForRendering.SetFloat("_CornerRadius", CornerRadius);
        _image.materialForRendering.SetFloat("_OverrideImageAlpha", OverrideImageAlpha);
        _image.materialForRendering.SetFloat("_GradientSize", GradientSize);
    }

    /// <summary>
    /// If something replaces the image's material, the glow material is recreated each frame until
    /// it uses the glow shader again.
    /// </summary>
    void Update()
    {
        //if we can, check the material and update the border col if it has changed
        if (_image == null || _image.material.shader.name != "Custom/UIBorderGlow") ResetMat();

        // Shader colours follow the image colour only when it changes, avoiding a push every
        // frame.
        if (_prevImageColor != _image.color)
        {
            _prevImageColor = _image.color;
            UpdateShaderValues();

        }
        //update the mesh if transform has changed
        if (transform.hasChanged && _image)
        {
            _image.SetVerticesDirty();
            _image.Rebuild(CanvasUpdate.PreRender);
        }
    }



    /// <summary>
    /// Writes the image's screen-space centre offset into uv1 and its rect size into uv2 for the
    /// shader.
    /// </summary>
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!_image) return;

        //calclulate the fancy scaling values
        RectTransform r = _image.rectTransform;
        // Requires the image to sit under a Canvas; it throws otherwise.
        var canvas = transform.GetComponentInParent<Canvas>().transform as RectTransform;
        Vector3 screenpos;
        // This result is overwritten below.
        RectTransformUtility.ScreenPointToWorldPointInRectangle(r, r.position, null, out screenpos);
        Vector3[] v = new Vector3[4];
        r.GetWorldCorners(v);
        // Converts pixels to canvas units; a 1080 px wide screen over a 540 wide canvas gives mul
        // 2.
        float mul = (float)Screen.width / canvas.rect.width;
        float mulH = (float)Screen.height / canvas.rect.height;
        float ScreenAspectRatio = (float)Screen.width / Screen.height;
        float canvAspectRatio = canvas.rect.width / canvas.rect.height;
        screenpos = (v[0] + v[2]) / 2 - new Vector3(Screen.width / 2f, Screen.height / 2f);
        screenpos.x /= mul;
        screenpos.y /= mulH;
        // Corrects for aspect mismatch between the screen and the canvas, so the vertical value
        // matches the canvas.
        screenpos.y /= ScreenAspectRatio / canvAspectRatio;
        UIVertex vertex = new UIVertex();
        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref vertex, i);
            //pass the screen space position
            vertex.uv1 = new Vector2(-screenpos.x, -screenpos.y);
            //pass shape size
            vertex.uv2 = _image.rectTransform.rect.size;

            vh.SetUIVertex(vertex, i);
        }

    }
}
