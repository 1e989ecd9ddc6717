// 漏斗线着色器：顶点颜色、Alpha 混合、不剔除；_StereoLeftOnly = 1 时 Single Pass 立体只输出左眼。
Shader "ElveFen/FunnelLeftEye"
{
    Properties
    {
        _StereoLeftOnly ("Stereo Left Only", Float) = 0
    }
    SubShader
    {
        Tags { "Queue" = "Overlay" "RenderType" = "Transparent" }
        Blend SrcAlpha OneMinusSrcAlpha
        Cull Off
        ZWrite Off
        ZTest Always

        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "UnityCG.cginc"

            float _StereoLeftOnly;

            struct appdata
            {
                float4 vertex : POSITION;
                fixed4 color : COLOR;
                UNITY_VERTEX_INPUT_INSTANCE_ID
            };

            struct v2f
            {
                float4 pos : SV_POSITION;
                fixed4 color : COLOR;
                float hide : TEXCOORD0;
                UNITY_VERTEX_OUTPUT_STEREO
            };

            v2f vert(appdata v)
            {
                v2f o;
                UNITY_SETUP_INSTANCE_ID(v);
                UNITY_INITIALIZE_VERTEX_OUTPUT_STEREO(o);
                o.pos = UnityObjectToClipPos(v.vertex);
                o.color = v.color;
                o.hide = 0;
            #if defined(UNITY_SINGLE_PASS_STEREO) || defined(UNITY_STEREO_INSTANCING_ENABLED)
                o.hide = _StereoLeftOnly * unity_StereoEyeIndex;
            #endif
                return o;
            }

            fixed4 frag(v2f i) : SV_Target
            {
                clip(0.5 - i.hide);
                return i.color;
            }
            ENDCG
        }
    }
}
