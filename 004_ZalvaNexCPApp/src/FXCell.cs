/*
 * Holds the data for one trend-chart column as a list of cell data. It also holds a line
 * visibility that starts as Visible and three double X values. Each cell keeps its colours as
 * strings, a numeric and a display value, and an int type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 走势图列数据
    /// </summary>
    public class FXCellDataCollection
    {
        public FXCellDataCollection()
        {
            Data = new List<FXCellData>();
            LineVisibility = Visibility.Visible;
        }
        public List<FXCellData> Data { get; private set; }

        public Visibility LineVisibility { get; set; }

        public double X { get; set; }
        public double X1 { get; set; }
        public double X2 { get; set; }

    }

    public class FXCellData
    {
        public string BackColor { get; set; }
        public string ForeColor { get; set; }
        public int ActualValue { get; set; }
        public string Value { get; set; }
        public int ValueType { get; set; }

        /// <summary>
        /// Returns the display Value, so the cell shows that text wherever it is turned into a
        /// string.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }

    }
}
