// Stands in for XNA 4.0's Microsoft.Xna.Framework.Graphics device side: GraphicsAdapter, GraphicsDevice,
// PresentationParameters, Viewport, the state objects, vertex types and enums. A plain renderer: it keeps
// the states and bindings set on it, and its draw calls draw nothing.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum GraphicsProfile
    {
        Reach,
        HiDef
    }

    public enum SurfaceFormat
    {
        Color,
        Single
    }

    public enum DepthFormat
    {
        None,
        Depth16,
        Depth24,
        Depth24Stencil8
    }

    public enum PrimitiveType
    {
        TriangleList,
        TriangleStrip,
        LineList,
        LineStrip
    }

    public enum BufferUsage
    {
        WriteOnly
    }

    public enum SetDataOptions
    {
        NoOverwrite
    }

    public enum IndexElementSize
    {
        SixteenBits
    }

    public enum Blend
    {
        One,
        Zero,
        SourceAlpha,
        InverseSourceAlpha
    }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class DisplayMode
    {
        public SurfaceFormat Format { get { return SurfaceFormat.Color; } }
    }

    public class GraphicsAdapter
    {
        private static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();
        private readonly DisplayMode displayMode = new DisplayMode();

        public static GraphicsAdapter DefaultAdapter { get { return defaultAdapter; } }

        public DisplayMode CurrentDisplayMode { get { return displayMode; } }

        public bool IsProfileSupported(GraphicsProfile graphicsProfile)
        {
            // Every profile counts as supported here; XNA's checks the adapter's hardware and can
            // report HiDef as unsupported.
            return true;
        }
    }

    public class PresentationParameters
    {
        public PresentationParameters()
        {
            BackBufferWidth = 800;
            BackBufferHeight = 480;
            BackBufferFormat = SurfaceFormat.Color;
        }

        public int BackBufferWidth { get; set; }

        public int BackBufferHeight { get; set; }

        public SurfaceFormat BackBufferFormat { get; set; }
    }

    public struct Viewport
    {
        public Viewport(int x, int y, int width, int height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class BlendState
    {
        public static readonly BlendState Opaque = new BlendState { ColorSourceBlend = Blend.One, AlphaSourceBlend = Blend.One, ColorDestinationBlend = Blend.Zero, AlphaDestinationBlend = Blend.Zero };
        public static readonly BlendState AlphaBlend = new BlendState { ColorSourceBlend = Blend.One, AlphaSourceBlend = Blend.One, ColorDestinationBlend = Blend.InverseSourceAlpha, AlphaDestinationBlend = Blend.InverseSourceAlpha };

        public BlendState()
        {
            ColorSourceBlend = Blend.One;
            AlphaSourceBlend = Blend.One;
            ColorDestinationBlend = Blend.Zero;
            AlphaDestinationBlend = Blend.Zero;
        }

        public Blend ColorSourceBlend { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend ColorDestinationBlend { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
    }

    public class DepthStencilState
    {
        public static readonly DepthStencilState Default = new DepthStencilState();
        public static readonly DepthStencilState None = new DepthStencilState { DepthBufferEnable = false, DepthBufferWriteEnable = false };

        public DepthStencilState()
        {
            DepthBufferEnable = true;
            DepthBufferWriteEnable = true;
        }

        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
    }

    public class RasterizerState
    {
        /// <summary>
        /// Neither holds a cull mode, so the two differ only as objects; XNA's set CullMode to None
        /// and CullCounterClockwiseFace.
        /// </summary>
        public static readonly RasterizerState CullNone = new RasterizerState();
        public static readonly RasterizerState CullCounterClockwise = new RasterizerState();
    }

    public class SamplerState
    {
        /// <summary>
        /// These four carry no filter or address mode and differ only as objects, unlike XNA's,
        /// which set Filter and AddressU, AddressV and AddressW.
        /// </summary>
        public static readonly SamplerState LinearClamp = new SamplerState();
        public static readonly SamplerState LinearWrap = new SamplerState();
        public static readonly SamplerState PointClamp = new SamplerState();
        public static readonly SamplerState PointWrap = new SamplerState();
    }

    public sealed class SamplerStateCollection
    {
        private readonly SamplerState[] states = new SamplerState[16];

        public SamplerState this[int index]
        {
            get { return states[index] ?? SamplerState.LinearWrap; }
            set { states[index] = value; }
        }
    }

    public struct RenderTargetBinding
    {
        private readonly RenderTarget2D renderTarget;

        public RenderTargetBinding(RenderTarget2D renderTarget)
        {
            this.renderTarget = renderTarget;
        }

        public Texture RenderTarget { get { return renderTarget; } }
    }

    public class GraphicsDevice
    {
        private readonly SamplerStateCollection samplerStates = new SamplerStateCollection();
        private RenderTargetBinding[] renderTargets = new RenderTargetBinding[0];

        public GraphicsDevice(GraphicsAdapter adapter, GraphicsProfile graphicsProfile, PresentationParameters presentationParameters)
        {
            GraphicsProfile = graphicsProfile;
            PresentationParameters = presentationParameters;
            Viewport = new Viewport(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
            BlendState = BlendState.Opaque;
            DepthStencilState = DepthStencilState.Default;
            RasterizerState = RasterizerState.CullCounterClockwise;
        }

        public GraphicsProfile GraphicsProfile { get; private set; }

        public PresentationParameters PresentationParameters { get; private set; }

        public Viewport Viewport { get; set; }

        public BlendState BlendState { get; set; }

        public DepthStencilState DepthStencilState { get; set; }

        public RasterizerState RasterizerState { get; set; }

        public SamplerStateCollection SamplerStates { get { return samplerStates; } }

        public IndexBuffer Indices { get; set; }

        /// <summary>
        /// The buffer is dropped here, unlike Indices, which is kept; XNA's device binds it as the
        /// vertex source for the draw calls that follow.
        /// </summary>
        public void SetVertexBuffer(VertexBuffer vertexBuffer)
        {
        }

        public void SetVertexBuffer(VertexBuffer vertexBuffer, int vertexOffset)
        {
        }

        // Like XNA, binding a target (or the back buffer, with null) resets the viewport to its full size.
        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            if (renderTarget == null)
                SetRenderTargets();
            else
                SetRenderTargets(new RenderTargetBinding(renderTarget));
        }

        public void SetRenderTargets(params RenderTargetBinding[] renderTargets)
        {
            this.renderTargets = renderTargets == null ? new RenderTargetBinding[0] : (RenderTargetBinding[])renderTargets.Clone();
            if (this.renderTargets.Length > 0)
            {
                Texture2D target = (Texture2D)this.renderTargets[0].RenderTarget;
                Viewport = new Viewport(0, 0, target.Width, target.Height);
            }
            else
            {
                Viewport = new Viewport(0, 0, PresentationParameters.BackBufferWidth, PresentationParameters.BackBufferHeight);
            }
        }

        public RenderTargetBinding[] GetRenderTargets()
        {
            return (RenderTargetBinding[])renderTargets.Clone();
        }

        public void Clear(Color color)
        {
        }

        /// <summary>
        /// Nothing is checked before these draws do nothing, whereas XNA's DrawPrimitives throws
        /// InvalidOperationException when no vertex buffer is set.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int vertexStart, int primitiveCount)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
        }
    }

    public class VertexDeclaration
    {
        internal VertexDeclaration(int vertexStride)
        {
            VertexStride = vertexStride;
        }

        public int VertexStride { get; private set; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(16);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(24);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }
    }
}
