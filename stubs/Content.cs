// Stand-in for XNA 3.1's content pipeline (Microsoft.Xna.Framework.Content): art is placeholders, models and avatar clips are read from small XML files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Content
{
    // Texture2D, SpriteFont and Effect assets are placeholders made without a file. Model and
    // CustomAvatarAnimationData assets are read from TitleLocation/RootDirectory/assetName.xml:
    //   <Model>: <Bone Name="" Parent="" Translation="x y z"/>, the first being the Root, Parent (optional)
    //     naming an earlier bone, Translation (optional) the transform relative to it; then
    //     <Mesh Name="" Bone="" BoundingSphere="x y z radius" Textured="true"/>, one part with its own
    //     BasicEffect, which Textured (optional) gives a blank Texture.
    //   <Animation Name="" Length="seconds">: <Keyframe Bone="index" Time="seconds" Translation="x y z"/>.
    // Numbers use a dot for decimals. Load gives the same object for the same asset name.
    public class ContentManager
    {
        internal const int PlaceholderTextureSize = 64;

        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        /// <summary>
        /// The service provider is neither kept nor used, unlike XNA, whose ContentManager exposes
        /// it as ServiceProvider and gets the graphics device from it.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory) { RootDirectory = rootDirectory; }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
                loaded[assetName] = asset = Read(typeof(T), assetName);
            return (T)asset;
        }

        object Read(Type type, string assetName)
        {
            if (type == typeof(Texture2D))
                return new Texture2D(PlaceholderTextureSize, PlaceholderTextureSize);
            if (type == typeof(SpriteFont))
                return new SpriteFont();
            if (type == typeof(Effect))
                return new Effect();

            // A missing file comes out as the FileNotFoundException of XElement.Load, and a bad
            // number as a FormatException from float.Parse, where XNA wraps load failures in a
            // ContentLoadException.
            string path = Path.Combine(StorageContainer.TitleLocation, RootDirectory, assetName + ".xml");
            if (type == typeof(Model))
                return ReadModel(XElement.Load(path), path);
            if (type == typeof(CustomAvatarAnimationData))
                return ReadAnimation(XElement.Load(path), path);
            // XNA reports an asset it cannot load as a ContentLoadException, not a
            // NotSupportedException.
            throw new NotSupportedException("No stand-in loader for " + type.Name + " (" + assetName + ")");
        }

        static Model ReadModel(XElement root, string path)
        {
            List<ModelBone> bones = new List<ModelBone>();
            foreach (XElement element in root.Elements("Bone"))
            {
                string parentName = (string)element.Attribute("Parent");
                ModelBone parent = null;
                if (parentName != null)
                {
                    parent = bones.FirstOrDefault(b => b.Name == parentName);
                    if (parent == null)
                        throw new InvalidDataException(path + ": parent bone " + parentName + " is not declared before its child");
                }
                Matrix transform = Matrix.Identity;
                if (element.Attribute("Translation") != null)
                    transform = Matrix.CreateTranslation(ReadVector3(Required(element, "Translation", path)));
                bones.Add(new ModelBone(Required(element, "Name", path), bones.Count, parent, transform));
            }
            if (bones.Count == 0)
                throw new InvalidDataException(path + ": a model needs at least one bone");

            List<ModelMesh> meshes = new List<ModelMesh>();
            foreach (XElement element in root.Elements("Mesh"))
            {
                string boneName = Required(element, "Bone", path);
                ModelBone bone = bones.FirstOrDefault(b => b.Name == boneName);
                if (bone == null)
                    throw new InvalidDataException(path + ": no bone named " + boneName);
                float[] sphere = ReadNumbers(Required(element, "BoundingSphere", path), 4);

                ModelMesh mesh = new ModelMesh(Required(element, "Name", path), bone, new BoundingSphere(new Vector3(sphere[0], sphere[1], sphere[2]), sphere[3]));
                BasicEffect effect = new BasicEffect();
                if ((bool?)element.Attribute("Textured") == true)
                    effect.Texture = new Texture2D(PlaceholderTextureSize, PlaceholderTextureSize);
                mesh.AddPart(effect);
                meshes.Add(mesh);
            }
            return new Model(bones, meshes);
        }

        static CustomAvatarAnimationData ReadAnimation(XElement root, string path)
        {
            List<Keyframe> keyframes = new List<Keyframe>();
            foreach (XElement element in root.Elements("Keyframe"))
            {
                int bone = int.Parse(Required(element, "Bone", path), CultureInfo.InvariantCulture);
                TimeSpan time = TimeSpan.FromSeconds(double.Parse(Required(element, "Time", path), CultureInfo.InvariantCulture));
                keyframes.Add(new Keyframe(bone, time, Matrix.CreateTranslation(ReadVector3(Required(element, "Translation", path)))));
            }
            TimeSpan length = TimeSpan.FromSeconds(double.Parse(Required(root, "Length", path), CultureInfo.InvariantCulture));
            return new CustomAvatarAnimationData(Required(root, "Name", path), length, keyframes);
        }

        static string Required(XElement element, string attribute, string path)
        {
            string value = (string)element.Attribute(attribute);
            if (value == null)
                throw new InvalidDataException(path + ": <" + element.Name + "> has no " + attribute);
            return value;
        }

        static Vector3 ReadVector3(string text)
        {
            float[] n = ReadNumbers(text, 3);
            return new Vector3(n[0], n[1], n[2]);
        }

        static float[] ReadNumbers(string text, int count)
        {
            float[] numbers = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (numbers.Length != count)
                throw new InvalidDataException("Expected " + count + " numbers in \"" + text + "\"");
            return numbers;
        }
    }
}
