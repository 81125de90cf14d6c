/*
 * Declares the callback shapes used by the front end: screen and control events pass only the
 * sender, while menu item events pass the chosen item's label.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Shared.Input;
using Shared.GUI2D;
using Microsoft.Xna.Framework.Audio;

namespace MiniRaceFrontEnd
{
    public delegate void ScreenEventDelegate(object sender);
    public delegate void BasicControlDelegate(object sender);
    public delegate void MenuItemEventDelegate(string itemName);

}
