using System;
using System.Collections.Generic;

namespace EvraVex
{
    /// <summary>
    /// One entry of the hamburger menu. Picking it in the menu raises Click.
    /// </summary>
    public class HamburgerItem
    {
        public string Text { get; set; } = "";

        public event EventHandler Click;

        internal void DoClick() => Click?.Invoke(this, EventArgs.Empty);

        public override string ToString() => Text;
    }

    /// <summary>
    /// What the hamburger menu lists, set through PelrimexContentPresenter.HamburgerContent.
    /// </summary>
    public class HamburgerContent
    {
        public List<HamburgerItem> Items { get; set; } = new List<HamburgerItem>();
    }
}
