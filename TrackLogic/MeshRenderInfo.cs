/*
 * Records, for one mesh of a model, its index in the model, the texture found on its first effect,
 * and which rendering technique names to use. When that effect has no texture, the technique names
 * are switched to the colour-only variants.
 */
using Microsoft.Xna.Framework.Graphics;

namespace TrackLogic
{
	public struct MeshRenderInfo
	{
		public ModelMesh mesh;
		public int indexInModel;
		public Texture2D texture;

		public string deferredRenderingTechnique;
		public string nonDeferredRenderingTechnique;

		public MeshRenderInfo( ModelMesh mesh, int index )
		{
			this.mesh = mesh;
			this.indexInModel = index;
			texture = null;

			deferredRenderingTechnique = "DeferredRenderingTexture";
			nonDeferredRenderingTechnique = "NonDeferredBasicRenderingTexture";

			// A mesh with no effects keeps a null texture and the texture technique names.
			if( mesh.Effects.Count > 0 )
			{
				Effect effect = mesh.Effects[0];
				BasicEffect bEffect = effect as BasicEffect;

				if( bEffect != null )
				{
					texture = bEffect.Texture;
				}
				else
				{
					// A non-BasicEffect is only searched for a parameter named "Texture"; if it
					// has none, the texture stays null.
					EffectParameter p = effect.Parameters["Texture"];
					if( p != null )
					{
						texture = p.GetValueTexture2D();
					}
				}


				if( texture == null )
				{
					// missing texture, change the name of the technique used in the deferred rendering
					deferredRenderingTechnique = "DeferredRenderingColor";
					nonDeferredRenderingTechnique = "NonDeferredBasicRenderingColor";
				}
			}
		}
	}
}
