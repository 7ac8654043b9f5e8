/*
 * Loads and draws the level geometry. EnvironmentManager reads the list of environments from an
 * XML file under the title location into EnvironmentDetails records. Environment looks a record up
 * in that list, loads its models through the ContentManager given to Initialise, and draws them
 * each frame. Loading by ID also moves every mesh part onto a per-environment custom effect and
 * keeps each mesh's original texture, so Draw can pass that texture to the shader.
 * LoadEnvironments and Initialise must both run before either LoadEnvironment overload.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace BalloonCars
{
    public class Environment : Entity
    {
        /// <summary>
        /// Each LoadEnvironment call appends to this list and nothing here clears it, so loading
        /// twice draws both sets.
        /// </summary>
        private List<Microsoft.Xna.Framework.Graphics.Model> worldModels = new List<Microsoft.Xna.Framework.Graphics.Model>();
        private ContentManager Content;

        /// <summary>
        /// Holds one texture per mesh, in the order meshes are visited during loading by ID; Draw
        /// walks the same order with its running index.
        /// </summary>
        private List<Microsoft.Xna.Framework.Graphics.Texture2D> worldTextures = new List<Microsoft.Xna.Framework.Graphics.Texture2D>();

        public Environment()
        {
        }

        public override void Initialise(ContentManager content)
        {
            Content = content;
        }

        /// <summary>
        /// Loads the models of every record whose name matches and keeps their original effects, so
        /// Draw takes the BasicEffect branch for them.
        /// </summary>
        public void LoadEnvironment(string environmentName)
        {
            GameManager.instance.environmentManager.environmentList.ForEach(delegate(EnvironmentDetails details)
            {
                if (details.Name == environmentName)
                {
                    details.Models.ForEach(delegate(string modelName)
                    {
                        worldModels.Add(Content.Load<Model>(modelName));
                    });
                }
            });
        }

        public void LoadEnvironment(int environmentID)
        {
            // The List indexer throws ArgumentOutOfRangeException for an ID outside the list. The
            // effect asset name is built from the ID, so ID 2 loads
            // Environments/EnvironmentEffect2.
            EnvironmentDetails selectedEnv = GameManager.instance.environmentManager.environmentList[environmentID];
            Effect effect = Content.Load<Effect>("Environments/EnvironmentEffect" + environmentID.ToString());
            foreach (string modelName in selectedEnv.Models)
            {
                Microsoft.Xna.Framework.Graphics.Model model = Content.Load<Microsoft.Xna.Framework.Graphics.Model>(modelName);
                foreach (ModelMesh modelMesh in model.Meshes)
                {
                    // The texture is captured before the effect is replaced, because it only lives
                    // on the BasicEffect. This needs the first part of each mesh to carry a
                    // BasicEffect: otherwise the as-cast yields null and reading Texture throws.
                    worldTextures.Add((modelMesh.MeshParts[0].Effect as BasicEffect).Texture);
                    foreach (ModelMeshPart meshPart in modelMesh.MeshParts)
                    {
                        // All parts of all meshes share this one Effect instance, so its
                        // parameters must be set right before each mesh is drawn.
                        meshPart.Effect = effect;
                    }
                }
                worldModels.Add(model);
            }
        }

        public override void Update(GameTime gameTime)
        {
        }

        public override void Draw(GameTime gameTime, Matrix view, Matrix proj)
        {
            int index = 0;
            foreach (Microsoft.Xna.Framework.Graphics.Model model in worldModels)
            {
                Microsoft.Xna.Framework.Matrix[] transforms = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(transforms);
                // Turns the whole level 135 degrees about Y, but only the custom-effect branch
                // applies it; BasicEffect meshes use their bone transform alone.
                Matrix world = Matrix.CreateRotationY(MathHelper.ToRadians(135f));
                foreach (ModelMesh modelMesh in model.Meshes)
                {
                    foreach (Effect effect in modelMesh.Effects)
                    {
                        BasicEffect basicEffect;
                        if ((basicEffect = (effect as BasicEffect)) != null)
                        {
                            basicEffect.EnableDefaultLighting();
                            basicEffect.World = transforms[modelMesh.ParentBone.Index];
                            basicEffect.View = view;
                            basicEffect.Projection = proj;

                        }
                        else
                        {
                            effect.Parameters["WorldViewProjection"].SetValue(transforms[modelMesh.ParentBone.Index] * world * view * proj);
                            effect.Parameters["World"].SetValue(transforms[modelMesh.ParentBone.Index] * world);
                            effect.Parameters["View"].SetValue(view);
                            // Takes the next captured texture. The index runs across all models in
                            // this draw, which matches the order in which the textures were added
                            // during loading.
                            effect.Parameters["DiffuseTexture"].SetValue(worldTextures[index]);
                            index++;
                        }
                    }
                    modelMesh.Draw();
                }
            }
        }
    }

    public class EnvironmentDetails
    {
        public List<string> Models = new List<string>();

        public string Name;

        public string Texture;
    }

    public class EnvironmentManager
    {
        public static EnvironmentManager instance;

        public List<EnvironmentDetails> environmentList = new List<EnvironmentDetails>();

        public EnvironmentManager()
        {
            instance = this;
        }

        /// <summary>
        /// Parses Environments.xml as a fragment and skips whitespace and comments. Each child of
        /// the root, of an environment element and of Models is cast to XmlElement, so any other
        /// node type there throws InvalidCastException. Unknown detail names are ignored, a missing
        /// Name or Texture stays null, and when an element has several text nodes the last one
        /// wins.
        /// </summary>
        public void LoadEnvironments()
        {
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlReaderSettings.IgnoreWhitespace = true;
            xmlReaderSettings.IgnoreComments = true;
            string filename = Path.Combine(StorageContainer.TitleLocation, "Content/Environments/Environments.xml");
            XmlReader xmlReader = XmlReader.Create(filename, xmlReaderSettings);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(xmlReader);
            foreach (XmlElement environmentElement in xmlDocument.DocumentElement)
            {
                EnvironmentDetails environmentDetails = new EnvironmentDetails();
                foreach (XmlElement detailElement in environmentElement.ChildNodes)
                {
                    if (detailElement.Name == "Name")
                    {
                        foreach (XmlNode childNode in detailElement.ChildNodes)
                        {
                            if (childNode.NodeType == XmlNodeType.Text)
                            {
                                environmentDetails.Name = childNode.Value;
                            }
                        }
                    }
                    else if (detailElement.Name == "Texture")
                    {
                        foreach (XmlNode childNode in detailElement.ChildNodes)
                        {
                            if (childNode.NodeType == XmlNodeType.Text)
                            {
                                environmentDetails.Texture = childNode.Value;
                            }
                        }
                    }
                    else if (detailElement.Name == "Models")
                    {
                        foreach (XmlElement modelElement in detailElement.ChildNodes)
                        {
                            foreach (XmlNode childNode in modelElement.ChildNodes)
                            {
                                if (childNode.NodeType == XmlNodeType.Text)
                                {
                                    environmentDetails.Models.Add(childNode.Value);
                                }
                            }
                        }
                    }
                }
                // Each environment element adds a record even when it is empty, and the list is
                // only appended to, so calling this twice duplicates entries.
                environmentList.Add(environmentDetails);
            }
            xmlReader.Close();
        }

        public EnvironmentDetails GetEnvironment(string environmentName) //the name of the environment to get
        {
            //search the list of environment details for an environment with a matching name
            foreach (EnvironmentDetails details in environmentList)
            {
                if (details.Name == environmentName)
                {
                    return details; //return the environment with the matching name
                }
            }
            return null; //if we didn't find an environment with the specified name, return null
        }


    }
}
