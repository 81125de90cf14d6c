using Shared.Input;

namespace Shared.GUI2D
{
    /// <summary>
    /// What a screen does with each of its controls.
    /// </summary>
    public interface IControl
    {
        InputType InputType { get; set; }
        bool Visible { get; set; }

        void LoadResources();
        void Activate(InputType inputType);
        void Deactivate();
        void Update(float elapsedInSecs);
        void Render(float elapsedInSecs);
    }
}
