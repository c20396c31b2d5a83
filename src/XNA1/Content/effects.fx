float4x4 xWorld;
float4x4 xView;
float4x4 xProjection;

struct VertexToPixel
{
    float4 Position : POSITION;
    float4 Color : COLOR0;
};

VertexToPixel ColoredNoShadingVS(float4 inPos : POSITION, float4 inColor : COLOR0)
{
    VertexToPixel output;
    output.Position = mul(mul(mul(inPos, xWorld), xView), xProjection);
    output.Color = inColor;
    return output;
}

float4 ColoredNoShadingPS(VertexToPixel input) : COLOR0
{
    return input.Color;
}

technique ColoredNoShading
{
    pass Pass0
    {
        VertexShader = compile vs_2_0 ColoredNoShadingVS();
        PixelShader = compile ps_2_0 ColoredNoShadingPS();
    }
}
