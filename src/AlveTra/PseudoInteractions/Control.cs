using System;
using AlveTra.PseudoDrawing;

namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// Base of every part a view is built from. There is no window system underneath: the host sets the
    /// bounds, paints through OnPaint, forwards the input to the On* methods and listens for repaint requests.
    /// </summary>
    public class Control
    {
        private static Control mFocused;
        private Rectangle mBounds;

        /// <summary>Called when the control asks the host for a repaint (Invalidate, Refresh, Update)</summary>
        public Action OnInvalidate;
        /// <summary>Called when the control asks the host for a repaint of a rectangle only</summary>
        public Action<Rectangle> OnInvalidateRect;
        /// <summary>Called when the control takes the focus</summary>
        public Action OnFocus;

        public event EventHandler Resize;
        public event EventHandler DoubleClick;
        public event EventHandler<MouseEventArgs> MouseDown;
        public event EventHandler<MouseEventArgs> MouseMove;
        public event EventHandler<MouseEventArgs> MouseUp;

        /// <summary>The mouse buttons held down, set by the host</summary>
        public static MouseButtons MouseButtons { get; set; }
        /// <summary>The modifier keys held down, set by the host</summary>
        public static Keys ModifierKeys { get; set; }
        /// <summary>The mouse position in screen coordinates</summary>
        public Point MousePosition { get; set; }

        public string Name { get; set; }
        public string Text { get; set; }
        public Control Parent { get; set; }
        public Cursor Cursor { get; set; } = Cursors.Default;
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;

        public Rectangle Bounds
        {
            get { return mBounds; }
            set
            {
                bool resized = value.Width != mBounds.Width || value.Height != mBounds.Height;
                mBounds = value;
                if (resized)
                    OnResize(EventArgs.Empty);
            }
        }

        public Point Location
        {
            get { return mBounds.Location; }
            set { Bounds = new Rectangle(value, mBounds.Size); }
        }

        public Size Size
        {
            get { return mBounds.Size; }
            set { Bounds = new Rectangle(mBounds.Location, value); }
        }

        public Size ClientSize
        {
            get { return Size; }
            set { Size = value; }
        }

        /// <summary>The client area, at (0, 0); setting it gives the control the rectangle's size</summary>
        public Rectangle ClientRectangle
        {
            get { return new Rectangle(0, 0, Width, Height); }
            set { Size = value.Size; }
        }

        public int Left
        {
            get { return mBounds.X; }
            set { Location = new Point(value, mBounds.Y); }
        }

        public int Top
        {
            get { return mBounds.Y; }
            set { Location = new Point(mBounds.X, value); }
        }

        public int Width
        {
            get { return mBounds.Width; }
            set { Size = new Size(value, mBounds.Height); }
        }

        public int Height
        {
            get { return mBounds.Height; }
            set { Size = new Size(mBounds.Width, value); }
        }

        /// <summary>There is no window to create: a control exists as soon as it is constructed</summary>
        public bool Created
        {
            get { return true; }
        }

        public bool Focused
        {
            get { return mFocused == this; }
        }

        public void Focus()
        {
            mFocused = this;
            OnFocus?.Invoke();
        }

        /// <summary>Asks the host for a repaint; a control the host does not listen to passes it to its parent</summary>
        public void Invalidate()
        {
            if (OnInvalidate != null)
                OnInvalidate();
            else if (Parent != null)
                Parent.Invalidate();
        }

        public void Invalidate(bool invalidateChildren)
        {
            Invalidate();
        }

        public void Invalidate(Rectangle rc)
        {
            if (OnInvalidateRect != null)
                OnInvalidateRect(rc);
            else
                Invalidate();
        }

        public void Refresh()
        {
            Invalidate();
        }

        public void Update()
        {
            Invalidate();
        }

        public Point PointToScreen(Point p)
        {
            for (Control c = this; c != null; c = c.Parent)
                p = new Point(p.X + c.Left, p.Y + c.Top);
            return p;
        }

        public Point PointToClient(Point p)
        {
            Point origin = PointToScreen(new Point(0, 0));
            return new Point(p.X - origin.X, p.Y - origin.Y);
        }

        /// <summary>Frees the control through its own IDisposable implementation, as WinForms' Dispose does through Dispose(bool)</summary>
        public void Dispose()
        {
            IDisposable own = this as IDisposable;
            if (own != null)
                own.Dispose();
        }

        public virtual void OnPaint(PaintEventArgs e)
        {
        }

        public virtual void OnResize(EventArgs e)
        {
            Resize?.Invoke(this, e);
        }

        public virtual void OnDoubleClick(EventArgs e)
        {
            DoubleClick?.Invoke(this, e);
        }

        public virtual void OnMouseDown(MouseEventArgs e)
        {
            MouseDown?.Invoke(this, e);
        }

        public virtual void OnMouseMove(MouseEventArgs e)
        {
            MouseMove?.Invoke(this, e);
        }

        public virtual void OnMouseUp(MouseEventArgs e)
        {
            MouseUp?.Invoke(this, e);
        }
    }
}
