/*
 * Plain data record for one dockable element: its title, alignment, state, position, height and
 * lookup key, plus which of close, minimize, resize and the option display it allows.
 */
namespace Mibelix.Syleno.DockControls
{
    public class DockElement_old
    {
        public string Title;
        public DockAlign Align;
        public DockState State;
        public int Pos;
        public int Height;
        public string Key;
        public bool CanClose;
        public bool CanMinimize;
        public bool CanResize;
        public bool ShowOption;

        /// <summary>
        /// The default element is 50 high and allows closing, minimizing and resizing; ShowOption
        /// stays false.
        /// </summary>
        public DockElement_old()
        {
            Height = 50;
            CanResize = true;
            CanClose = true;
            CanMinimize = true;
        }


        /// <summary>
        /// Height stays 0 with this constructor, unlike the parameterless one.
        /// </summary>
        public DockElement_old(string key, string nam, DockAlign al, int position)
        {
            Title = nam;
            Align = al;
            Pos = position;
            Key = key;
            CanClose = true;
            CanMinimize = true;
            CanResize = true;

        }


    }
}
