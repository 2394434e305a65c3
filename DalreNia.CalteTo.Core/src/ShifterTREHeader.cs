/*
 * Converts a rectangle's edges into integer boundaries on a grid of 2^24 units per
 * extentWidthLimitation. The properties hold the last Shift result and stay 0 until Shift is
 * called.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class ShifterTREHeader
    {
        #region Private Fields

        private double degree;

        #endregion Private Fields

        #region Public Properties

        public int NorthBoundary { get; private set; }

        public int EastBoundary { get; private set; }

        public int SouthBoundary { get; private set; }

        public int WestBoundary { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public ShifterTREHeader(double extentWidthLimitation)
        {
            // With a width of 360 this is about 46603.38 units per coordinate unit, so an X of
            // -180 maps to -8388608.
            degree = (double)(1 << 24) / extentWidthLimitation;
        }

        #endregion Public Constructors

        #region Public Methods

        public void Shift(RectangleShape Frontier)
        {
            // Convert.ToInt32 rounds to the nearest integer and throws for coordinates beyond
            // about 128 extent widths from zero.
            NorthBoundary = Convert.ToInt32(Frontier.UpperLeftPoint.Y * degree);
            EastBoundary = Convert.ToInt32(Frontier.LowerRightPoint.X * degree);
            SouthBoundary = Convert.ToInt32(Frontier.LowerRightPoint.Y * degree);
            WestBoundary = Convert.ToInt32(Frontier.UpperLeftPoint.X * degree);
        }

        #endregion Public Methods
    }
}
