/*
 * Plain data holders for chart cells: a collection has its cell list, a line visibility that
 * starts as Visible, and three X coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ZalvaNex.CP.App
{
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
        /// Returns Value, so the cell shows its display text rather than ActualValue.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
    }
}
