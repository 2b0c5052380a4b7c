// Stand-in for the dark-theme WinForms control and docking library: the docking panel.
// A DarkDockPanel holds four regions (Controls order: Document, Bottom, Left, Right); a region holds
// groups, stacked and resizable by dragging the gaps and the region's inner edge; a group shows one
// of its contents at a time under a strip of tabs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Docking
{
    public enum DarkDockArea
    {
        None,
        Document,
        Left,
        Right,
        Bottom
    }

    public class DockContentEventArgs : EventArgs
    {
        public DarkDockContent Content { get; }

        public DockContentEventArgs(DarkDockContent content)
        {
            Content = content;
        }
    }

    public class DarkDockContent : UserControl
    {
        private string _dockText;

        public DarkDockContent()
        {
            BackColor = Colors.GreyBackground;
            ForeColor = Colors.LightText;
        }

        // Title shown on the content's tab.
        public string DockText
        {
            get { return _dockText; }
            set
            {
                _dockText = value;
                DockGroup?.RefreshTabs();
            }
        }

        // Names the content in a saved DockPanelState.
        public string SerializationKey { get; set; }

        // Region the content goes to when added with DarkDockPanel.AddContent.
        public DarkDockArea DefaultDockArea { get; set; }

        public DarkDockArea DockArea => DockGroup?.DockRegion.DockArea ?? DarkDockArea.None;

        public DarkDockPanel DockPanel { get; internal set; }

        public DarkDockGroup DockGroup { get; internal set; }

        // Raised by Close().
        public event EventHandler WindowClosed;

        public virtual void Close()
        {
            DockPanel?.RemoveContent(this);
            WindowClosed?.Invoke(this, EventArgs.Empty);
        }

        // Brings the content's tab to the front of its group and focuses it.
        public new void Select()
        {
            DockGroup?.SetVisibleContent(this);
            base.Select();
        }
    }

    public class DarkDocument : DarkDockContent
    {
        public DarkDocument()
        {
            DefaultDockArea = DarkDockArea.Document;
        }

        // A closed document is finished with: it is disposed once the current event is over.
        public override void Close()
        {
            DarkDockPanel panel = DockPanel;
            base.Close();
            if (panel != null && panel.IsHandleCreated)
                panel.BeginInvoke(new Action(Dispose));
            else
                Dispose();
        }
    }

    public class DarkToolWindow : DarkDockContent
    {
        public DarkToolWindow()
        {
            DefaultDockArea = DarkDockArea.Left;
        }
    }

    public class DarkDockPanel : UserControl
    {
        private static readonly DarkDockArea[] RegionOrder = { DarkDockArea.Document, DarkDockArea.Bottom, DarkDockArea.Left, DarkDockArea.Right };
        private readonly Dictionary<DarkDockArea, DarkDockRegion> _regions = new Dictionary<DarkDockArea, DarkDockRegion>();
        private readonly List<DarkDockContent> _contents = new List<DarkDockContent>();

        public event EventHandler<DockContentEventArgs> ContentAdded;
        public event EventHandler<DockContentEventArgs> ContentRemoved;

        /// <summary>
        /// Both filters can be registered with Application.AddMessageFilter, as the library
        /// expects, but here each returns false for every message. The library's filters carry out
        /// content dragging and splitter resizing.
        /// </summary>
        public DockContentDragFilter DockContentDragFilter { get; } = new DockContentDragFilter();
        public DockResizeFilter DockResizeFilter { get; } = new DockResizeFilter();

        public DarkDockPanel()
        {
            BackColor = Colors.GreyBackground;
            // The last control docks first: Right and Left take the full height, Bottom sits between them.
            foreach (DarkDockArea area in RegionOrder)
            {
                var region = new DarkDockRegion(area);
                _regions[area] = region;
                Controls.Add(region);
            }
        }

        // Adds the content to its DefaultDockArea: documents share one group, tool windows get their own.
        public void AddContent(DarkDockContent content)
        {
            if (_contents.Contains(content))
                return;
            DarkDockArea area = content.DefaultDockArea == DarkDockArea.None ? DarkDockArea.Document : content.DefaultDockArea;
            Attach(content, GroupFor(_regions[area], content));
        }

        public void RemoveContent(DarkDockContent content)
        {
            if (!_contents.Remove(content))
                return;
            DarkDockGroup group = content.DockGroup;
            group.RemoveContent(content);
            if (group.Contents.Count == 0)
                group.DockRegion.RemoveGroup(group);
            content.DockPanel = null;
            ContentRemoved?.Invoke(this, new DockContentEventArgs(content));
        }

        public bool ContainsContent(DarkDockContent content)
        {
            return _contents.Contains(content);
        }

        public List<DarkDockContent> GetDocuments()
        {
            return _contents.FindAll(c => c.DockArea == DarkDockArea.Document);
        }

        public DockPanelState GetDockPanelState()
        {
            var state = new DockPanelState();
            foreach (DarkDockArea area in RegionOrder)
            {
                DarkDockRegion region = _regions[area];
                var regionState = new DockRegionState { Area = area, Size = region.Size };
                foreach (DarkDockGroup group in region.Groups)
                {
                    regionState.Groups.Add(new DockGroupState
                    {
                        Contents = group.Contents.Select(c => c.SerializationKey).ToList(),
                        VisibleContent = group.VisibleContent?.SerializationKey,
                        Size = group.DockSize
                    });
                }
                state.Regions.Add(regionState);
            }
            return state;
        }

        // Puts each content named in the state into its recorded region and group and restores the sizes.
        // Keys the function does not know (returns null for) are skipped.
        public void RestoreDockPanelState(DockPanelState state, Func<string, DarkDockContent> getContentBySerializationKey)
        {
            foreach (DockRegionState regionState in state.Regions)
            {
                DarkDockRegion region = _regions[regionState.Area];
                if (!regionState.Size.IsEmpty)
                    region.Size = regionState.Size;
                foreach (DockGroupState groupState in regionState.Groups)
                {
                    DarkDockGroup group = null;
                    foreach (string key in groupState.Contents)
                    {
                        DarkDockContent content = getContentBySerializationKey(key);
                        if (content == null)
                            continue;
                        content.DockPanel?.RemoveContent(content);
                        if (group == null)
                            group = GroupFor(region, content);
                        Attach(content, group);
                    }
                    if (group == null)
                        continue;
                    if (!groupState.Size.IsEmpty)
                    {
                        group.DockSize = groupState.Size;
                        region.PerformLayout();
                    }
                    DarkDockContent visible = group.Contents.Find(c => c.SerializationKey == groupState.VisibleContent);
                    if (visible != null)
                        group.SetVisibleContent(visible);
                }
            }
        }

        private static DarkDockGroup GroupFor(DarkDockRegion region, DarkDockContent content)
        {
            if (region.DockArea == DarkDockArea.Document && region.Groups.Count > 0)
                return region.Groups[0];
            return region.AddGroup(new Size(content.Width, content.Height + DarkDockTabStrip.StripHeight));
        }

        private void Attach(DarkDockContent content, DarkDockGroup group)
        {
            _contents.Add(content);
            content.DockPanel = this;
            group.AddContent(content);
            ContentAdded?.Invoke(this, new DockContentEventArgs(content));
        }
    }

    public class DarkDockRegion : Panel
    {
        private const int SplitSize = 4;
        private const int MinSize = 40;
        private const int NoDrag = -2, EdgeDrag = -1;

        private int _drag = NoDrag;
        private Point _dragStart;
        private int _dragStartSize;
        private bool _inLayout;

        public DarkDockArea DockArea { get; }

        internal bool InLayout => _inLayout;

        internal List<DarkDockGroup> Groups { get; } = new List<DarkDockGroup>();

        // Left and Right stack their groups downwards, Bottom from left to right.
        private bool Vertical => DockArea != DarkDockArea.Bottom;

        internal DarkDockRegion(DarkDockArea area)
        {
            DockArea = area;
            BackColor = Colors.DarkBackground; // shows in the split gaps
            switch (area)
            {
                case DarkDockArea.Document: Dock = DockStyle.Fill; break;
                case DarkDockArea.Bottom: Dock = DockStyle.Bottom; Height = 200; break;
                case DarkDockArea.Left: Dock = DockStyle.Left; Width = 250; break;
                case DarkDockArea.Right: Dock = DockStyle.Right; Width = 250; break;
            }
            Visible = area == DarkDockArea.Document;
        }

        internal DarkDockGroup AddGroup(Size size)
        {
            var group = new DarkDockGroup(this) { Size = size };
            Groups.Add(group);
            Controls.Add(group);
            Visible = true;
            PerformLayout();
            return group;
        }

        internal void RemoveGroup(DarkDockGroup group)
        {
            Groups.Remove(group);
            Controls.Remove(group);
            group.Dispose();
            Visible = Groups.Count > 0 || DockArea == DarkDockArea.Document;
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            Rectangle r = ClientRectangle;
            switch (DockArea)
            {
                case DarkDockArea.Left: r.Width -= SplitSize; break;
                case DarkDockArea.Right: r.X += SplitSize; r.Width -= SplitSize; break;
                case DarkDockArea.Bottom: r.Y += SplitSize; r.Height -= SplitSize; break;
            }
            int pos = Vertical ? r.Top : r.Left;
            int end = Vertical ? r.Bottom : r.Right;
            for (int i = 0; i < Groups.Count; i++)
            {
                DarkDockGroup group = Groups[i];
                int size = end - pos;
                if (i < Groups.Count - 1)
                {
                    size = Vertical ? group.DockSize.Height : group.DockSize.Width;
                    // Leave the groups below (or to the right) at least their minimum size.
                    if (r.Width > 0 && r.Height > 0)
                        size = Math.Max(MinSize, Math.Min(size, end - pos - (Groups.Count - 1 - i) * (MinSize + SplitSize)));
                }
                size = Math.Max(size, 0);
                _inLayout = true;
                if (Vertical)
                    group.SetBounds(r.Left, pos, r.Width, size);
                else
                    group.SetBounds(pos, r.Top, size, r.Height);
                _inLayout = false;
                pos += size + SplitSize;
            }
        }

        // EdgeDrag: the region's inner edge; i >= 0: the gap after group i; NoDrag: neither.
        private int HitSplit(Point p)
        {
            if ((DockArea == DarkDockArea.Left && p.X >= Width - SplitSize) ||
                (DockArea == DarkDockArea.Right && p.X < SplitSize) ||
                (DockArea == DarkDockArea.Bottom && p.Y < SplitSize))
                return EdgeDrag;
            for (int i = 0; i < Groups.Count - 1; i++)
            {
                Rectangle b = Groups[i].Bounds;
                if (Vertical ? p.Y >= b.Bottom && p.Y < b.Bottom + SplitSize : p.X >= b.Right && p.X < b.Right + SplitSize)
                    return i;
            }
            return NoDrag;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            _drag = HitSplit(e.Location);
            _dragStart = Cursor.Position;
            if (_drag == EdgeDrag)
                _dragStartSize = DockArea == DarkDockArea.Bottom ? Height : Width;
            else if (_drag >= 0)
                _dragStartSize = Vertical ? Groups[_drag].DockSize.Height : Groups[_drag].DockSize.Width;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int hit = _drag != NoDrag ? _drag : HitSplit(e.Location);
            bool upDown = hit == EdgeDrag ? DockArea == DarkDockArea.Bottom : Vertical;
            Cursor = hit == NoDrag ? Cursors.Default : upDown ? Cursors.SizeNS : Cursors.SizeWE;
            if (_drag == NoDrag)
                return;

            int dx = Cursor.Position.X - _dragStart.X;
            int dy = Cursor.Position.Y - _dragStart.Y;
            if (_drag == EdgeDrag)
            {
                switch (DockArea)
                {
                    case DarkDockArea.Left: Width = Math.Max(MinSize, _dragStartSize + dx); break;
                    case DarkDockArea.Right: Width = Math.Max(MinSize, _dragStartSize - dx); break;
                    case DarkDockArea.Bottom: Height = Math.Max(MinSize, _dragStartSize - dy); break;
                }
            }
            else if (_drag < Groups.Count)
            {
                if (Vertical)
                    Groups[_drag].Height = Math.Max(MinSize, _dragStartSize + dy);
                else
                    Groups[_drag].Width = Math.Max(MinSize, _dragStartSize + dx);
                PerformLayout();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _drag = NoDrag;
        }
    }

    // The contents sharing one place in a region; one is visible at a time, picked on the tab strip.
    public class DarkDockGroup : Panel
    {
        private readonly DarkDockTabStrip _tabs;

        public DarkDockRegion DockRegion { get; }

        public DarkDockContent VisibleContent { get; private set; }

        // The size last given from outside the region's layout (by code or by dragging a split);
        // the region keeps it for every group but the last one, which takes the rest.
        internal Size DockSize { get; set; }

        internal List<DarkDockContent> Contents { get; } = new List<DarkDockContent>();

        internal DarkDockGroup(DarkDockRegion region)
        {
            DockRegion = region;
            BackColor = Colors.GreyBackground;
            _tabs = new DarkDockTabStrip(this);
            Controls.Add(_tabs);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (DockRegion != null && !DockRegion.InLayout)
            {
                DockSize = Size;
                DockRegion.PerformLayout();
            }
        }

        internal void AddContent(DarkDockContent content)
        {
            Contents.Add(content);
            content.DockGroup = this;
            content.Dock = DockStyle.Fill;
            Controls.Add(content);
            _tabs.SendToBack(); // docks first, so the strip stays on top of the content
            SetVisibleContent(content);
        }

        internal void RemoveContent(DarkDockContent content)
        {
            Contents.Remove(content);
            Controls.Remove(content);
            content.DockGroup = null;
            if (VisibleContent == content)
                SetVisibleContent(Contents.LastOrDefault());
            else
                RefreshTabs();
        }

        internal void SetVisibleContent(DarkDockContent content)
        {
            VisibleContent = content;
            foreach (DarkDockContent c in Contents)
                c.Visible = c == content;
            RefreshTabs();
        }

        internal void RefreshTabs()
        {
            _tabs.Invalidate();
        }
    }

    // One tab per content of the group; tool windows have a close cross on their tab.
    internal class DarkDockTabStrip : Control
    {
        public const int StripHeight = 24;
        private readonly DarkDockGroup _group;

        public DarkDockTabStrip(DarkDockGroup group)
        {
            _group = group;
            Dock = DockStyle.Top;
            Height = StripHeight;
            BackColor = Colors.HeaderBackground;
            ForeColor = Colors.LightText;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        private List<(DarkDockContent content, Rectangle tab, Rectangle close)> Tabs()
        {
            var tabs = new List<(DarkDockContent, Rectangle, Rectangle)>();
            int x = 0;
            foreach (DarkDockContent content in _group.Contents)
            {
                // Only tool-window tabs get a close cross. The library also puts one on document
                // tabs, and its tool windows draw their own title header with a close button.
                bool closable = content is DarkToolWindow;
                int width = TextRenderer.MeasureText(content.DockText ?? "", Font).Width + 16 + (closable ? 18 : 0);
                var tab = new Rectangle(x, 0, width, Height);
                Rectangle close = closable ? new Rectangle(tab.Right - 20, (Height - 10) / 2, 10, 10) : Rectangle.Empty;
                tabs.Add((content, tab, close));
                x += width + 1;
            }
            return tabs;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            foreach (var t in Tabs())
            {
                bool active = t.content == _group.VisibleContent;
                using (var brush = new SolidBrush(active ? Colors.LightBackground : Colors.GreyBackground))
                    e.Graphics.FillRectangle(brush, t.tab);
                if (active)
                    using (var brush = new SolidBrush(Colors.BlueSelection))
                        e.Graphics.FillRectangle(brush, t.tab.X, t.tab.Bottom - 2, t.tab.Width, 2);
                var textBounds = new Rectangle(t.tab.X + 8, 0, t.tab.Width - 16 - (t.close.IsEmpty ? 0 : 18), Height);
                TextRenderer.DrawText(e.Graphics, t.content.DockText ?? "", Font, textBounds, ForeColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
                if (!t.close.IsEmpty)
                    using (var pen = new Pen(ForeColor, 1.5f))
                    {
                        e.Graphics.DrawLine(pen, t.close.Left, t.close.Top, t.close.Right, t.close.Bottom);
                        e.Graphics.DrawLine(pen, t.close.Left, t.close.Bottom, t.close.Right, t.close.Top);
                    }
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            foreach (var t in Tabs())
            {
                if (!t.tab.Contains(e.Location))
                    continue;
                Rectangle closeHit = t.close;
                closeHit.Inflate(3, 3);
                if (!t.close.IsEmpty && closeHit.Contains(e.Location))
                    t.content.Close();
                else
                    t.content.Select();
                return;
            }
        }
    }

    // Saved layout: written to and read from JSON, so plain properties and parameterless constructors.
    public class DockPanelState
    {
        public List<DockRegionState> Regions { get; set; } = new List<DockRegionState>();
    }

    public class DockRegionState
    {
        public DarkDockArea Area { get; set; }
        public Size Size { get; set; }
        public List<DockGroupState> Groups { get; set; } = new List<DockGroupState>();
    }

    public class DockGroupState
    {
        public List<string> Contents { get; set; } = new List<string>();
        public string VisibleContent { get; set; }
        public Size Size { get; set; }
    }

    // Contents are not dragged between regions here, so every message passes through.
    public class DockContentDragFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }
    }

    // Regions and groups resize through their own split edges (DarkDockRegion), so every message passes through.
    public class DockResizeFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }
    }
}
