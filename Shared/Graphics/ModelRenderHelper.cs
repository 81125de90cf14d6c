using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shared.Graphics
{
    /// <summary>
    /// Puts a model on one of the renderer's effects and draws it with a camera.
    /// </summary>
    public static class ModelRenderHelper
    {
        /// <summary>
        /// Gives every mesh part its own clone of the effect, so each can hold its own parameters,
        /// and carries the part's texture over into the clone's "Texture" parameter (left null
        /// when the part has none). Works again on a model already changed.
        /// </summary>
        public static void ChangeEffectUsedByModel(Model model, Effect effect)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    Texture2D texture = null;
                    BasicEffect basicEffect = part.Effect as BasicEffect;
                    if (basicEffect != null)
                    {
                        texture = basicEffect.Texture;
                    }
                    else if (part.Effect != null && part.Effect.Parameters["Texture"] != null)
                    {
                        texture = part.Effect.Parameters["Texture"].GetValueTexture2D();
                    }

                    Effect partEffect = effect.Clone();
                    partEffect.Parameters["Texture"].SetValue(texture);
                    part.Effect = partEffect;
                }
            }
        }

        /// <summary>
        /// Draws each mesh at its bone transform times world, seen from the camera. The generic
        /// deferred and non-deferred technique names become their texture or colour variant, as
        /// the renderer chooses them.
        /// </summary>
        public static void RenderModel(string technique, BaseCamera camera, Model model, Matrix world)
        {
            Matrix[] boneTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    EffectTechnique effectTechnique = effect.Techniques[TechniqueFor(technique, effect)];
                    if (effectTechnique != null)
                    {
                        effect.CurrentTechnique = effectTechnique;
                    }

                    effect.Parameters["World"].SetValue(boneTransforms[mesh.ParentBone.Index] * world);
                    effect.Parameters["View"].SetValue(camera.ViewMatrix);
                    effect.Parameters["Projection"].SetValue(camera.ProjMatrix);
                }
                mesh.Draw();
            }
        }

        private static string TechniqueFor(string technique, Effect effect)
        {
            if (technique != "DeferredRendering" && technique != "NonDeferredBasicRendering")
            {
                return technique;
            }
            bool textured = effect.Parameters["Texture"].GetValueTexture2D() != null;
            return technique + (textured ? "Texture" : "Color");
        }
    }
}
