// Stand-in for FastWpfGrid's model side: the model base a grid shows, and the cells and text blocks it hands out.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace FastWpfGrid
{
    public interface IFastGridView
    {
        void Refresh();
    }

    public interface IFastGridBlock
    {
        string TextData { get; }
        bool IsBold { get; }
        bool IsItalic { get; }
        Color? FontColor { get; }
    }

    public interface IFastGridCell
    {
        IEnumerable<IFastGridBlock> Blocks { get; }
        Color? BackgroundColor { get; }
        CellDecoration Decoration { get; }
        Color? DecorationColor { get; }
        string ToolTipText { get; }
    }

    public enum FastGridBlockType
    {
        Text,
        Default = Text,
    }

    public enum CellDecoration
    {
        None,
        Diagonal,
    }

    public class FastGridBlockImpl : IFastGridBlock
    {
        public FastGridBlockType BlockType { get; set; }
        public string TextData { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public Color? FontColor { get; set; }
    }

    public class FastGridCellImpl : IFastGridCell
    {
        public IEnumerable<IFastGridBlock> SetBlocks { set => Blocks = value; }
        public IEnumerable<IFastGridBlock> Blocks { get; private set; } = new IFastGridBlock[0];
        public Color? BackgroundColor { get; set; }
        public CellDecoration Decoration { get; set; }
        public Color? DecorationColor { get; set; }
        public string ToolTipText { get; set; }
    }

    /// <summary>A cell of the model; null row or column means a header.</summary>
    public struct FastGridCellAddress
    {
        public FastGridCellAddress(int? row, int? column)
        {
            Row = row;
            Column = column;
        }

        public int? Row { get; }
        public int? Column { get; }
    }

    public abstract class FastGridModelBase
    {
        private readonly List<IFastGridView> _views = new List<IFastGridView>();

        public abstract int RowCount { get; }
        public abstract int ColumnCount { get; }

        public virtual string GetCellText(int row, int column) => "";

        public virtual void SetCellText(int row, int column, object value)
        {
        }

        public virtual IFastGridCell GetCell(IFastGridView view, int row, int column) =>
            new FastGridCellImpl { SetBlocks = new[] { new FastGridBlockImpl { TextData = GetCellText(row, column) } } };

        public virtual IFastGridCell GetColumnHeader(IFastGridView view, int column) =>
            new FastGridCellImpl { SetBlocks = new[] { new FastGridBlockImpl { TextData = column.ToString(), IsBold = true } } };

        public virtual IFastGridCell GetRowHeader(IFastGridView view, int row) =>
            new FastGridCellImpl { SetBlocks = new[] { new FastGridBlockImpl { TextData = row.ToString(), IsBold = true } } };

        public virtual IFastGridCell GetGridHeader(IFastGridView view) => new FastGridCellImpl();

        public void AttachView(IFastGridView view) => _views.Add(view);

        public void DetachView(IFastGridView view) => _views.Remove(view);

        /// <summary>Tells every view showing this model to draw it again.</summary>
        public void NotifyRefresh() => _views.ForEach(n => n.Refresh());
    }
}
