using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shared.Graphics
{
    /// <summary>
    /// A shader parameter given by name and value, set on any effect with SetParameterToShader.
    /// </summary>
    public class PairParameterName
    {
        private string name;
        private Action<EffectParameter> setValue;

        public PairParameterName(string name)
        {
            this.name = name;
        }

        public void SetValue(Texture2D value)
        {
            setValue = delegate(EffectParameter parameter) { parameter.SetValue(value); };
        }

        public void SetValue(Matrix value)
        {
            setValue = delegate(EffectParameter parameter) { parameter.SetValue(value); };
        }

        /// <summary>
        /// Does nothing when no value was set or the effect has no parameter of this name.
        /// </summary>
        public void SetParameterToShader(Effect effect)
        {
            EffectParameter parameter = effect.Parameters[name];
            if (parameter != null && setValue != null)
            {
                setValue(parameter);
            }
        }
    }
}
