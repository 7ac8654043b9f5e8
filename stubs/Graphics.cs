// Stand-in for XNA 3.1's graphics (Microsoft.Xna.Framework.Graphics): draws nothing, but models keep their bones, meshes and effects.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum MultiSampleType
    {
        None,
        FourSamples
    }

    public enum Blend
    {
        Zero,
        One,
        SourceAlpha,
        InverseSourceAlpha
    }

    public enum BlendFunction
    {
        Add
    }

    public enum SpriteBlendMode
    {
        AlphaBlend
    }

    public enum SpriteSortMode
    {
        Immediate
    }

    public enum SaveStateMode
    {
        SaveState
    }

    public enum SpriteEffects
    {
        None
    }

    public enum BufferUsage
    {
        WriteOnly
    }

    public enum PrimitiveType
    {
        TriangleList
    }

    public class PresentationParameters
    {
        internal int BackBufferWidth;
        internal int BackBufferHeight;

        internal PresentationParameters(int backBufferWidth, int backBufferHeight)
        {
            BackBufferWidth = backBufferWidth;
            BackBufferHeight = backBufferHeight;
        }

        public int MultiSampleQuality { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
    }

    public struct Viewport
    {
        internal Viewport(int x, int y, int width, int height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    /// <summary>Starts as XNA's does: no alpha blending, source One, destination Zero.</summary>
    public class RenderState
    {
        internal RenderState()
        {
            BlendFunction = BlendFunction.Add;
            SourceBlend = Blend.One;
            DestinationBlend = Blend.Zero;
        }

        public bool AlphaBlendEnable { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
    }

    public class GraphicsDevice
    {
        internal GraphicsDevice(PresentationParameters presentationParameters)
        {
            Viewport = new Viewport(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
            RenderState = new RenderState();
            Vertices = new VertexStreamCollection();
        }

        public Viewport Viewport { get; private set; }
        public RenderState RenderState { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        public void Clear(Color color) { }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
    }

    public abstract class Texture
    {
    }

    public class Texture2D : Texture
    {
        internal Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    /// <summary>Every character is the same size; MeasureString gives the widest line and the line count times the line height.</summary>
    public class SpriteFont
    {
        internal const int CharacterWidth = 10;
        internal const int LineHeight = 20;

        internal SpriteFont() { }

        public Vector2 MeasureString(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            int lines = 1;
            int width = 0;
            int widest = 0;
            foreach (char c in text)
            {
                if (c == '\n')
                {
                    lines++;
                    width = 0;
                }
                else if (c != '\r')
                {
                    width++;
                    widest = Math.Max(widest, width);
                }
            }
            return new Vector2(widest * CharacterWidth, lines * LineHeight);
        }
    }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { }

        /// <summary>
        /// Begin and End are not paired or checked, so drawing without Begin or calling Begin twice
        /// passes here, while XNA throws InvalidOperationException.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }

        public void Draw(Texture2D texture, Vector2 position, Color color) { }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { }

        public void End() { }
    }

    // Effects: any parameter and technique name exists, and every technique has one pass.

    public class EffectParameter
    {
        internal EffectParameter() { }

        public void SetValue(Matrix value) { }
        public void SetValue(Texture value) { }
        public void SetValue(Vector3 value) { }
    }

    public class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection() { }

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                // An unknown name makes and keeps a new parameter, where XNA returns null, so a
                // misspelt parameter name goes unnoticed here.
                if (!parameters.TryGetValue(name, out parameter))
                    parameters[name] = parameter = new EffectParameter();
                return parameter;
            }
        }
    }

    public class EffectPass
    {
        internal EffectPass() { }

        public void Begin() { }

        public void End() { }
    }

    public class EffectPassCollection : ReadOnlyCollection<EffectPass>
    {
        internal EffectPassCollection() : base(new EffectPass[] { new EffectPass() }) { }
    }

    public class EffectTechnique
    {
        internal EffectTechnique() { Passes = new EffectPassCollection(); }

        public EffectPassCollection Passes { get; private set; }
    }

    public class EffectTechniqueCollection
    {
        readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        internal EffectTechniqueCollection() { }

        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique;
                // An unknown technique name is also created on demand, where XNA returns null.
                if (!techniques.TryGetValue(name, out technique))
                    techniques[name] = technique = new EffectTechnique();
                return technique;
            }
        }
    }

    public class Effect
    {
        internal Effect()
        {
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
            // CurrentTechnique starts as a separate technique that is not in Techniques, while XNA
            // starts it as the effect's first technique.
            CurrentTechnique = new EffectTechnique();
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }

        public void End() { }
    }

    public class BasicDirectionalLight
    {
        internal BasicDirectionalLight() { }

        public Vector3 DiffuseColor { get; set; }
    }

    public class BasicEffect : Effect
    {
        internal BasicEffect() { DirectionalLight0 = new BasicDirectionalLight(); }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public bool LightingEnabled { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public BasicDirectionalLight DirectionalLight0 { get; private set; }
        public Texture2D Texture { get; internal set; }

        /// <summary>
        /// Only sets LightingEnabled. XNA also sets up three directional lights and an ambient
        /// colour, but here DirectionalLight0 and AmbientLightColor keep whatever they held.
        /// </summary>
        public void EnableDefaultLighting() { LightingEnabled = true; }
    }

    // Models, built by the content manager from a data file.

    public class ModelBone
    {
        internal ModelBone(string name, int index, ModelBone parent, Matrix transform)
        {
            Name = name;
            Index = index;
            Parent = parent;
            Transform = transform;
        }

        internal string Name { get; private set; }
        public int Index { get; private set; }
        /// <summary>Null for the root.</summary>
        internal ModelBone Parent { get; private set; }
        /// <summary>Relative to the parent bone.</summary>
        public Matrix Transform { get; set; }
    }

    public class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> bones) : base(bones) { }

        public ModelBone this[string boneName]
        {
            get
            {
                foreach (ModelBone bone in this)
                {
                    if (bone.Name == boneName)
                        return bone;
                }
                throw new KeyNotFoundException("No bone named " + boneName);
            }
        }
    }

    public class ModelMeshPart
    {
        readonly ModelMesh mesh;
        Effect effect;

        internal ModelMeshPart(ModelMesh mesh, Effect effect)
        {
            this.mesh = mesh;
            this.effect = effect;
        }

        /// <summary>Setting it also updates the mesh's Effects.</summary>
        public Effect Effect
        {
            get { return effect; }
            set
            {
                effect = value;
                mesh.UpdateEffects();
            }
        }
    }

    public class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> parts) : base(parts) { }
    }

    /// <summary>The distinct effects of a mesh's parts, in part order.</summary>
    public class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> effects) : base(effects) { }
    }

    public class ModelMesh
    {
        readonly List<ModelMeshPart> parts = new List<ModelMeshPart>();
        readonly List<Effect> effects = new List<Effect>();

        internal ModelMesh(string name, ModelBone parentBone, BoundingSphere boundingSphere)
        {
            Name = name;
            ParentBone = parentBone;
            BoundingSphere = boundingSphere;
            MeshParts = new ModelMeshPartCollection(parts);
            Effects = new ModelEffectCollection(effects);
        }

        public string Name { get; private set; }
        public ModelBone ParentBone { get; private set; }
        public BoundingSphere BoundingSphere { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }
        public ModelEffectCollection Effects { get; private set; }

        public void Draw() { }

        internal void AddPart(Effect effect)
        {
            parts.Add(new ModelMeshPart(this, effect));
            UpdateEffects();
        }

        internal void UpdateEffects()
        {
            effects.Clear();
            foreach (ModelMeshPart part in parts)
            {
                if (part.Effect != null && !effects.Contains(part.Effect))
                    effects.Add(part.Effect);
            }
        }
    }

    public class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes) : base(meshes) { }
    }

    public class Model
    {
        /// <summary>Each bone's parent must come before it in the list.</summary>
        internal Model(IList<ModelBone> bones, IList<ModelMesh> meshes)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }
        public ModelBone Root { get { return Bones[0]; } }

        /// <summary>Each bone's absolute transform is its own Transform times its parent's absolute transform.</summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            if (destinationBoneTransforms == null)
                throw new ArgumentNullException("destinationBoneTransforms");
            if (destinationBoneTransforms.Length < Bones.Count)
                throw new ArgumentOutOfRangeException("destinationBoneTransforms");

            foreach (ModelBone bone in Bones)
            {
                if (bone.Parent == null)
                    destinationBoneTransforms[bone.Index] = bone.Transform;
                else
                    destinationBoneTransforms[bone.Index] = bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }

    // Vertices and vertex buffers: accepted and not drawn.

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;
    }

    /// <summary>Only passed along to a VertexDeclaration; it describes nothing.</summary>
    public struct VertexElement
    {
    }

    public struct VertexPositionColorTexture
    {
        /// <summary>Position (12 bytes), packed colour (4) and texture coordinate (8).</summary>
        public static readonly int SizeInBytes = 24;
        /// <summary>
        /// Three default elements that describe nothing, where XNA's give the offset, format and
        /// usage of the position, colour and texture coordinate.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[3];

        internal Vector3 Position;
        internal Color Color;
        internal Vector2 TextureCoordinate;

        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }

        public void Dispose() { }
    }

    public class VertexBuffer
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) { SizeInBytes = sizeInBytes; }

        public int SizeInBytes { get; private set; }

        /// <summary>For tests: whether Dispose has released the buffer.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The data is dropped, where XNA copies it into the buffer.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct { }

        public void Dispose() { IsDisposed = true; }
    }

    public class VertexStream
    {
        internal VertexStream() { }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride) { }
    }

    public class VertexStreamCollection
    {
        /// <summary>
        /// Only one stream exists, so any index but 0 throws IndexOutOfRangeException, where XNA's
        /// device offers several streams.
        /// </summary>
        readonly VertexStream[] streams = { new VertexStream() };

        internal VertexStreamCollection() { }

        /// <summary>The device has one stream, index 0.</summary>
        public VertexStream this[int index] { get { return streams[index]; } }
    }
}
