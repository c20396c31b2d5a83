// Stand-in for the XNA Framework 4.0 graphics (GraphicsDevice, vertices, Effect, SpriteBatch, SpriteFont):
// lines and text are drawn with GDI+ into a back buffer that Present puts onto the device window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using N = System.Numerics;

namespace Microsoft.Xna.Framework.Graphics
{
    public class PresentationParameters
    {
        public IntPtr DeviceWindowHandle { get; set; }
    }

    public struct Viewport
    {
        public int Width, Height;
        public float AspectRatio => (float)Width / Height;
    }

    public enum PrimitiveType { LineList, LineStrip }
    public enum CullMode { None }
    public enum FillMode { Solid }

    public class RasterizerState
    {
        public CullMode CullMode { get; set; }
        public FillMode FillMode { get; set; }
    }

    public class VertexDeclaration { }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration();
    }

    public class GraphicsDevice
    {
        readonly PresentationParameters parameters;
        Bitmap backBuffer;
        internal System.Drawing.Graphics Canvas;
        internal static Matrix WorldViewProjection; // set by the last applied effect pass

        internal GraphicsDevice(PresentationParameters parameters) { this.parameters = parameters; }

        public Viewport Viewport { get; private set; }
        public RasterizerState RasterizerState { get; set; }

        internal void Reset(int width, int height)
        {
            Canvas?.Dispose();
            backBuffer?.Dispose();
            backBuffer = new Bitmap(width, height);
            Canvas = System.Drawing.Graphics.FromImage(backBuffer);
            Viewport = new Viewport { Width = width, Height = height };
        }

        public void Clear(Color color) => Canvas.Clear(color.C);

        public void DrawUserPrimitives(PrimitiveType primitiveType, VertexPositionColor[] vertexData, int vertexOffset, int primitiveCount, VertexDeclaration vertexDeclaration) =>
            DrawLines(primitiveType, i => vertexData[vertexOffset + i], primitiveCount);

        public void DrawUserIndexedPrimitives(PrimitiveType primitiveType, VertexPositionColor[] vertexData, int vertexOffset, int numVertices, int[] indexData, int indexOffset, int primitiveCount, VertexDeclaration vertexDeclaration) =>
            DrawLines(primitiveType, i => vertexData[vertexOffset + indexData[indexOffset + i]], primitiveCount);

        void DrawLines(PrimitiveType type, Func<int, VertexPositionColor> vertex, int count)
        {
            for (int p = 0; p < count; p++)
            {
                int first = type == PrimitiveType.LineList ? 2 * p : p;
                // Only the first vertex's color is used for the whole line, unlike XNA, which
                // blends the two vertex colors along it.
                VertexPositionColor a = vertex(first), b = vertex(first + 1);
                var ca = N.Vector4.Transform(new N.Vector4(a.Position.V, 1), WorldViewProjection.M);
                var cb = N.Vector4.Transform(new N.Vector4(b.Position.V, 1), WorldViewProjection.M);
                // clip to the near (z >= 0) and far (z <= w) planes
                if (!Clip(ref ca, ref cb, ca.Z, cb.Z) || !Clip(ref ca, ref cb, ca.W - ca.Z, cb.W - cb.Z)) continue;
                using (var pen = new Pen(a.Color.C))
                    Canvas.DrawLine(pen, ToScreen(ca), ToScreen(cb));
            }
        }

        static bool Clip(ref N.Vector4 a, ref N.Vector4 b, float da, float db)
        {
            if (da < 0 && db < 0) return false;
            if (da < 0) a = N.Vector4.Lerp(a, b, da / (da - db));
            else if (db < 0) b = N.Vector4.Lerp(b, a, db / (db - da));
            return true;
        }

        PointF ToScreen(N.Vector4 c) =>
            new PointF((c.X / c.W + 1) * Viewport.Width / 2, (1 - c.Y / c.W) * Viewport.Height / 2);

        internal void Present()
        {
            var control = Control.FromHandle(parameters.DeviceWindowHandle);
            using (var g = control.CreateGraphics())
                g.DrawImage(backBuffer, control.ClientRectangle);
        }
    }

    public class SpriteFont
    {
        internal readonly Font Font;

        internal SpriteFont(string file)
        {
            XElement asset = XDocument.Load(file).Root.Element("Asset");
            Font = new Font((string)asset.Element("FontName"), (float)asset.Element("Size"));
        }
    }

    public class SpriteBatch
    {
        readonly GraphicsDevice device;
        public SpriteBatch(GraphicsDevice graphicsDevice) { device = graphicsDevice; }

        /// <summary>
        /// Begin and End do nothing in this stub, so DrawString paints onto the back buffer at
        /// once; XNA requires Begin first and, in its default mode, draws the batched text only at
        /// End.
        /// </summary>
        public void Begin() { }
        public void End() { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            using (var brush = new SolidBrush(color.C))
                device.Canvas.DrawString(text, spriteFont.Font, brush, position.X, position.Y, StringFormat.GenericTypographic);
        }
    }

    public class Effect
    {
        // Reads the parameters (float4x4) and the techniques with their passes from the .fx source.
        internal Effect(string file)
        {
            string source = File.ReadAllText(file);
            Parameters = Regex.Matches(source, @"\bfloat4x4\s+(\w+)\s*;").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => new EffectParameter());
            Techniques = Regex.Matches(source, @"\btechnique\s+(\w+)\s*\{((?:[^{}]|\{[^{}]*\})*)\}").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => new EffectTechnique(Regex.Matches(m.Groups[2].Value, @"\bpass\b").Cast<Match>()
                    .Select(p => new EffectPass(this)).ToList()));
        }

        public EffectTechnique CurrentTechnique { get; set; }
        public Dictionary<string, EffectTechnique> Techniques { get; }
        public Dictionary<string, EffectParameter> Parameters { get; }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(List<EffectPass> passes) { Passes = passes; }
        public List<EffectPass> Passes { get; }
    }

    public class EffectPass
    {
        readonly Effect effect;
        internal EffectPass(Effect effect) { this.effect = effect; }

        /// <summary>
        /// Apply in this stub runs no shader from the .fx file, unlike XNA: it only stores the
        /// product of the xWorld, xView and xProjection parameters for DrawLines, and throws if the
        /// effect declares none of these names.
        /// </summary>
        public void Apply() => GraphicsDevice.WorldViewProjection =
            effect.Parameters["xWorld"].Value * effect.Parameters["xView"].Value * effect.Parameters["xProjection"].Value;
    }

    public class EffectParameter
    {
        internal Matrix Value;
        public void SetValue(Matrix value) { Value = value; }
    }
}
