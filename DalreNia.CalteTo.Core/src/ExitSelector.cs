/*
 * Decides which side an isoline leaves a grid cell by, given the side it entered and the contour
 * value it follows. CheckExit sends each entry side to an Into method. That method subtracts the
 * value from the four corner values and rotates them so the entry edge always sits in the
 * TopLeft–LeftBottom slot, and CheckExitStatus then classifies the sign pattern. A corner equal to
 * the value ends the track with Death. A saddle pattern goes to CheckDiagonalExit, which recurses
 * into sub-rectangles from RectangleCalculator through CheckExit. The diagonalTrackCounter field
 * is shared by all these calls on one instance and caps how many saddles are resolved by
 * subdivision.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class ExitSelector
    {
        /// <summary>
        /// Counts the saddle cases handled by CheckDiagonalExit on this instance. Only the
        /// constructor and CheckDiagonalExit write it, so the count never goes down between
        /// CheckExit calls, and after nine saddles every later one gets the fixed MaxDiagonalTrack
        /// answer.
        /// </summary>
        private int diagonalTrackCounter;

        public ExitSelector()
        {
            diagonalTrackCounter = 0;
        }

        /// <summary>
        /// Returns the side the track leaves destRect by. A direction other than the four sides,
        /// such as Death, has no case and comes back unchanged. The call can throw from
        /// CheckExitStatus, and for saddle cells it recurses through CheckDiagonalExit.
        /// </summary>
        public IsoTrackDirection CheckExit(IsoValueRectangle destRect, IsoTrackDirection enterDirection, double enterValue)
        {

            IsoTrackDirection exitDirection = enterDirection;
            switch (enterDirection)
            {
                case IsoTrackDirection.Left:
                    exitDirection = IntoLeft(destRect, enterValue);
                    break;
                case IsoTrackDirection.Top:
                    exitDirection = IntoTop(destRect, enterValue);
                    break;
                case IsoTrackDirection.Right:
                    exitDirection = IntoRight(destRect, enterValue);
                    break;
                case IsoTrackDirection.Bottom:
                    exitDirection = IntoBottom(destRect, enterValue);
                    break;
            }


            return exitDirection;
        }

        /// <summary>
        /// Expects corner values that already have the contour value subtracted and are rotated so
        /// the entry edge runs from TopLeft to LeftBottom. It returns an IntersectionStatus as int
        /// that names the edge the contour crosses in that frame: ExitLT is the top edge
        /// (TopLeft–RightTop), ExitRT the right edge (RightTop–BottomRight) and ExitRB the bottom
        /// edge (LeftBottom–BottomRight). ExitLB is the pattern where signs alternate around the
        /// cell, so all three other edges are crossed.
        /// </summary>
        private static int CheckExitStatus(IsoValueRectangle diffValueRect)
        {
            int diffStatus = 0;

            // Entry corners with the same strict sign mean the contour cannot cross the entry
            // edge, so the cell is rejected. A zero there passes this test and is caught by the
            // tangent check below.
            if ((diffValueRect.TopLeft > 0 && diffValueRect.LeftBottom > 0) || (diffValueRect.TopLeft < 0 && diffValueRect.LeftBottom < 0))
            {
                throw new InvalidOperationException("The Grid Cell Matrix is not correct for building Isolines.");
            }
            else if (diffValueRect.BottomRight == 0 || diffValueRect.RightTop == 0 || diffValueRect.TopLeft == 0 || diffValueRect.LeftBottom == 0)
            {
                // Any corner lying exactly on the contour value counts as a touch, and every Into
                // method turns that into Death.
                diffStatus = (int)IntersectionStatus.TangentNone;
            }
            else
            {
                // Worked case: diffs TopLeft 2, LeftBottom -2, RightTop 1 and BottomRight -1 reach
                // ExitRT, because the sign changes only between RightTop and BottomRight. The else
                // branch mirrors these tests for a negative TopLeft.
                if (diffValueRect.TopLeft > 0)
                {
                    if (diffValueRect.RightTop > 0 && diffValueRect.BottomRight > 0)
                    {
                        diffStatus = (int)IntersectionStatus.ExitRB;
                    }
                    else if (diffValueRect.RightTop > 0 && diffValueRect.BottomRight < 0)
                    {
                        diffStatus = (int)IntersectionStatus.ExitRT;
                    }
                    else if (diffValueRect.RightTop < 0 && diffValueRect.BottomRight < 0)
                    {
                        diffStatus = (int)IntersectionStatus.ExitLT;
                    }
                    else if (diffValueRect.RightTop < 0 && diffValueRect.BottomRight > 0)
                    {
                        diffStatus = (int)IntersectionStatus.ExitLB;
                    }
                }
                else
                {
                    if (diffValueRect.RightTop < 0 && diffValueRect.BottomRight < 0)
                    {
                        diffStatus = (int)IntersectionStatus.ExitRB;
                    }
                    else if (diffValueRect.RightTop < 0 && diffValueRect.BottomRight > 0)
                    {
                        diffStatus = (int)IntersectionStatus.ExitRT;
                    }
                    else if (diffValueRect.RightTop > 0 && diffValueRect.BottomRight > 0)
                    {
                        diffStatus = (int)IntersectionStatus.ExitLT;
                    }
                    else if (diffValueRect.RightTop > 0 && diffValueRect.BottomRight < 0)
                    {
                        diffStatus = (int)IntersectionStatus.ExitLB;
                    }
                }
            }

            // Stays 0 only if no branch matched. With all four corners nonzero and the entry
            // corners of opposite sign, one of the four RightTop/BottomRight sign pairs always
            // matches.
            return diffStatus;
        }

        private IsoTrackDirection IntoLeft(IsoValueRectangle destRect, double enterValue)
        {
            // Left: b-> top, l<- bottom, r-> right, no exit -> die
            IsoTrackDirection exitDir = IsoTrackDirection.Left;

            // The left side needs no rotation, so each difference keeps its own corner. Example:
            // corners TopLeft 5, LeftBottom 1, BottomRight 2 and RightTop 4 with enterValue 3 give
            // 2, -2, -1 and 1. CheckExitStatus reports that as ExitRT, which maps to Right.
            IsoValueRectangle diffValueRect = new IsoValueRectangle
            {
                LeftBottom = destRect.LeftBottom - enterValue,
                BottomRight = destRect.BottomRight - enterValue,
                RightTop = destRect.RightTop - enterValue,
                TopLeft = destRect.TopLeft - enterValue
            };

            switch (CheckExitStatus(diffValueRect))
            {
                case (int)IntersectionStatus.ExitLT:
                    exitDir = IsoTrackDirection.Top;
                    break;
                case (int)IntersectionStatus.ExitRT:
                    exitDir = IsoTrackDirection.Right;
                    break;
                case (int)IntersectionStatus.ExitRB:
                    exitDir = IsoTrackDirection.Bottom;
                    break;
                case (int)IntersectionStatus.ExitLB:
                    // ExitLB is the saddle case, where the corner signs alone cannot tell which of
                    // three edges the track takes, so the cell is subdivided.
                    exitDir = CheckDiagonalExit(destRect, IsoTrackDirection.Left, enterValue);
                    break;
                case (int)IntersectionStatus.TangentNone:
                    exitDir = IsoTrackDirection.Death;
                    break;
            }

            return exitDir;
        }

        private IsoTrackDirection IntoTop(IsoValueRectangle destRect, double enterValue)
        {
            // Top: r-> right, t<- left, l-> bottom, no exit -> die
            IsoTrackDirection exitDir = IsoTrackDirection.Top;

            // A quarter turn puts the top edge in the entry slots: the actual RightTop and TopLeft
            // take the TopLeft and LeftBottom places. The status's top, right and bottom edges
            // then stand for the actual right, bottom and left edges, which the cases below
            // translate back.
            IsoValueRectangle diffValueRect = new IsoValueRectangle
                                      {
                                          TopLeft = destRect.RightTop - enterValue,
                                          RightTop = destRect.BottomRight - enterValue,
                                          BottomRight = destRect.LeftBottom - enterValue,
                                          LeftBottom = destRect.TopLeft - enterValue
                                      };

            switch (CheckExitStatus(diffValueRect))
            {
                case (int)IntersectionStatus.ExitLT:
                    exitDir = IsoTrackDirection.Right;
                    break;
                case (int)IntersectionStatus.ExitRT:
                    exitDir = IsoTrackDirection.Bottom;
                    break;
                case (int)IntersectionStatus.ExitRB:
                    exitDir = IsoTrackDirection.Left;
                    break;
                case (int)IntersectionStatus.ExitLB:
                    exitDir = CheckDiagonalExit(destRect, IsoTrackDirection.Top, enterValue);
                    break;
                case (int)IntersectionStatus.TangentNone:
                    exitDir = IsoTrackDirection.Death;
                    break;
            }

            return exitDir;
        }

        private IsoTrackDirection IntoRight(IsoValueRectangle destRect, double enterValue)
        {
            // Right: t-> left, r<- top, b-> bottom, no exit -> die
            IsoTrackDirection exitDir = IsoTrackDirection.Right;

            // A half turn puts BottomRight and RightTop in the entry slots, so the rotated top
            // edge is the actual bottom edge, the rotated right edge is the actual left edge and
            // the rotated bottom edge is the actual top edge.
            IsoValueRectangle diffValueRect = new IsoValueRectangle
                                      {
                                          BottomRight = destRect.TopLeft - enterValue,
                                          TopLeft = destRect.BottomRight - enterValue,
                                          RightTop = destRect.LeftBottom - enterValue,
                                          LeftBottom = destRect.RightTop - enterValue
                                      };

            switch (CheckExitStatus(diffValueRect))
            {
                case (int)IntersectionStatus.ExitLT:
                    exitDir = IsoTrackDirection.Bottom;
                    break;
                case (int)IntersectionStatus.ExitRT:
                    exitDir = IsoTrackDirection.Left;
                    break;
                case (int)IntersectionStatus.ExitRB:
                    exitDir = IsoTrackDirection.Top;
                    break;
                case (int)IntersectionStatus.ExitLB:
                    exitDir = CheckDiagonalExit(destRect, IsoTrackDirection.Right, enterValue);
                    break;
                case (int)IntersectionStatus.TangentNone:
                    exitDir = IsoTrackDirection.Death;
                    break;
            }

            return exitDir;
        }

        private IsoTrackDirection IntoBottom(IsoValueRectangle destRect, double enterValue)
        {
            // Bottom: l-> bottom, b<- right, t-> left, no exit -> die
            IsoTrackDirection exitDir = IsoTrackDirection.Bottom;

            // This rotation puts LeftBottom and BottomRight in the entry slots, so the rotated
            // top, right and bottom edges are the actual left, top and right edges.
            IsoValueRectangle diffValueRect = new IsoValueRectangle
                                      {
                                          TopLeft = destRect.LeftBottom - enterValue,
                                          LeftBottom = destRect.BottomRight - enterValue,
                                          BottomRight = destRect.RightTop - enterValue,
                                          RightTop = destRect.TopLeft - enterValue,
                                      };

            switch (CheckExitStatus(diffValueRect))
            {
                case (int)IntersectionStatus.ExitLT:
                    exitDir = IsoTrackDirection.Left;
                    break;
                case (int)IntersectionStatus.ExitRT:
                    exitDir = IsoTrackDirection.Top;
                    break;
                case (int)IntersectionStatus.ExitRB:
                    exitDir = IsoTrackDirection.Right;
                    break;
                case (int)IntersectionStatus.ExitLB:
                    exitDir = CheckDiagonalExit(destRect, IsoTrackDirection.Bottom, enterValue);
                    break;
                case (int)IntersectionStatus.TangentNone:
                    exitDir = IsoTrackDirection.Death;
                    break;
            }

            return exitDir;
        }

        private IsoTrackDirection CheckDiagonalExit(IsoValueRectangle destRect, IsoTrackDirection enterDirection, double enterValue)
        {
            //Note. threshold value is 9 fixied.
            if (++diagonalTrackCounter > 9)
            {
                // The prefix increment makes the tenth saddle on this instance the first one to
                // skip subdivision. This return also bounds the recursion, because each nested
                // saddle raises the same counter.
                return MaxDiagonalTrack(enterDirection);
            }

            // cornerValue is the entry-edge corner that CheckExitStatus's rotated frame places in
            // TopLeft. centerValue is the value RectangleCalculator gives for the entry side.
            double cornerValue = 0;
            double centerValue = 0;
            IsoTrackDirection exitDirection = enterDirection;

            switch (enterDirection)
            {
                case IsoTrackDirection.Left:
                    cornerValue = destRect.TopLeft;
                    centerValue = RectangleCalculator.GetCenterLeftValue(destRect);
                    break;
                case IsoTrackDirection.Top:
                    cornerValue = destRect.RightTop;
                    centerValue = RectangleCalculator.GetCenterTopValue(destRect);
                    break;
                case IsoTrackDirection.Right:
                    cornerValue = destRect.BottomRight;
                    centerValue = RectangleCalculator.GetCenterRightValue(destRect);
                    break;
                case IsoTrackDirection.Bottom:
                    cornerValue = destRect.LeftBottom;
                    centerValue = RectangleCalculator.GetCenterBottomValue(destRect);
                    break;
            }


            // True when enterValue lies between cornerValue (inclusive) and centerValue
            // (exclusive), in either order. Example: a Left entry with TopLeft 5 and a center
            // value of 3 takes this branch for enterValue 4 or 5, but not for 3. The near
            // sub-rectangle is tried first, and the far one only if the track would cross the near
            // one straight to the opposite side.
            if ((enterValue >= cornerValue && enterValue < centerValue) || (enterValue <= cornerValue && enterValue > centerValue))
            {
                exitDirection = IntoNearLeftSubdivision(destRect, enterDirection, enterValue);
                if (isOppositeDirection(enterDirection, exitDirection))
                {
                    exitDirection = IntoFarLeftSubdivision(destRect, enterDirection, enterValue);
                }
            }
            else
            {
                exitDirection = IntoNearRightSubdivision(destRect, enterDirection, enterValue);
                if (isOppositeDirection(enterDirection, exitDirection))
                {
                    exitDirection = IntoFarRightSubdivision(destRect, enterDirection, enterValue);
                }
            }

            return exitDirection;


        }


        private IsoTrackDirection IntoNearLeftSubdivision(IsoValueRectangle destRect, IsoTrackDirection enterDirection, double enterValue)
        {
            IsoValueRectangle subdivRect;
            // Picks the RectangleCalculator sub-rectangle named after the same corner used as
            // cornerValue for this side: TopLeft for Left, RightTop for Top, BottomRight for Right
            // and LeftBottom for Bottom. CheckExit then runs on it with the unchanged side and
            // value, and may reach CheckDiagonalExit again.
            switch (enterDirection)
            {
                case IsoTrackDirection.Left:
                    subdivRect = RectangleCalculator.GetTopLeftRectValue(destRect);
                    break;
                case IsoTrackDirection.Top:
                    subdivRect = RectangleCalculator.GetRightTopRectValue(destRect);
                    break;
                case IsoTrackDirection.Right:
                    subdivRect = RectangleCalculator.GetBottomRightRectValue(destRect);
                    break;
                case IsoTrackDirection.Bottom:
                    subdivRect = RectangleCalculator.GetLeftBottomRectValue(destRect);
                    break;
                default:
                    // Reached only with a direction other than the four sides. CheckExit has no
                    // case for such a direction and returns it unchanged.
                    subdivRect = new IsoValueRectangle();
                    break;
            }

            return CheckExit(subdivRect, enterDirection, enterValue);
        }

        private IsoTrackDirection IntoNearRightSubdivision(IsoValueRectangle destRect, IsoTrackDirection enterDirection, double enterValue)
        {
            IsoValueRectangle subdivRect;
            // The near-right choice uses the entry edge's other corner: LeftBottom for Left,
            // TopLeft for Top, RightTop for Right and BottomRight for Bottom.
            switch (enterDirection)
            {
                case IsoTrackDirection.Left:
                    subdivRect = RectangleCalculator.GetLeftBottomRectValue(destRect);
                    break;
                case IsoTrackDirection.Top:
                    subdivRect = RectangleCalculator.GetTopLeftRectValue(destRect);
                    break;
                case IsoTrackDirection.Right:
                    subdivRect = RectangleCalculator.GetRightTopRectValue(destRect);
                    break;
                case IsoTrackDirection.Bottom:
                    subdivRect = RectangleCalculator.GetBottomRightRectValue(destRect);
                    break;
                default:
                    subdivRect = new IsoValueRectangle();
                    break;
            }

            return CheckExit(subdivRect, enterDirection, enterValue);
        }

        private IsoTrackDirection IntoFarLeftSubdivision(IsoValueRectangle destRect, IsoTrackDirection enterDirection, double enterValue)
        {
            IsoValueRectangle subdivRect;
            // The far-left choice takes the corner next to cornerValue on the side away from the
            // entry edge: RightTop for Left, BottomRight for Top, LeftBottom for Right and TopLeft
            // for Bottom.
            switch (enterDirection)
            {
                case IsoTrackDirection.Left:
                    subdivRect = RectangleCalculator.GetRightTopRectValue(destRect);
                    break;
                case IsoTrackDirection.Top:
                    subdivRect = RectangleCalculator.GetBottomRightRectValue(destRect);
                    break;
                case IsoTrackDirection.Right:
                    subdivRect = RectangleCalculator.GetLeftBottomRectValue(destRect);
                    break;
                case IsoTrackDirection.Bottom:
                    subdivRect = RectangleCalculator.GetTopLeftRectValue(destRect);
                    break;
                default:
                    subdivRect = new IsoValueRectangle();
                    break;
            }

            return CheckExit(subdivRect, enterDirection, enterValue);
        }

        private IsoTrackDirection IntoFarRightSubdivision(IsoValueRectangle destRect, IsoTrackDirection enterDirection, double enterValue)
        {
            IsoValueRectangle subdivRect;
            // The far-right choice is the corner diagonally opposite cornerValue, which is the
            // last sub-rectangle not yet tried.
            switch (enterDirection)
            {
                case IsoTrackDirection.Left:
                    subdivRect = RectangleCalculator.GetBottomRightRectValue(destRect);
                    break;
                case IsoTrackDirection.Top:
                    subdivRect = RectangleCalculator.GetLeftBottomRectValue(destRect);
                    break;
                case IsoTrackDirection.Right:
                    subdivRect = RectangleCalculator.GetTopLeftRectValue(destRect);
                    break;
                case IsoTrackDirection.Bottom:
                    subdivRect = RectangleCalculator.GetRightTopRectValue(destRect);
                    break;
                default:
                    subdivRect = new IsoValueRectangle();
                    break;
            }

            return CheckExit(subdivRect, enterDirection, enterValue);
        }

        private static bool isOppositeDirection(IsoTrackDirection enterDir, IsoTrackDirection exitDir)
        {
            // Only the four pairs of facing sides count. Any pair involving Death, or the same
            // side twice, gives false.
            if (enterDir == IsoTrackDirection.Left && exitDir == IsoTrackDirection.Right)
            {
                return true;
            }
            else if (enterDir == IsoTrackDirection.Top && exitDir == IsoTrackDirection.Bottom)
            {
                return true;
            }
            else if (enterDir == IsoTrackDirection.Right && exitDir == IsoTrackDirection.Left)
            {
                return true;
            }
            else if (enterDir == IsoTrackDirection.Bottom && exitDir == IsoTrackDirection.Top)
            {
                return true;
            }
            else
                return false;
        }

        private static IsoTrackDirection MaxDiagonalTrack(IsoTrackDirection enterDirection)
        {
            // Gives a saddle a fixed exit without subdividing. Any direction other than the four
            // sides comes back unchanged.
            IsoTrackDirection exitDirection = enterDirection;
            switch (enterDirection)
            {
                case IsoTrackDirection.Left:
                    exitDirection = IsoTrackDirection.Bottom;
                    break;
                case IsoTrackDirection.Top:
                    exitDirection = IsoTrackDirection.Right;
                    break;
                case IsoTrackDirection.Right:
                    exitDirection = IsoTrackDirection.Top;
                    break;
                case IsoTrackDirection.Bottom:
                    exitDirection = IsoTrackDirection.Left;
                    break;
            }
            return exitDirection;

        }

    }
}
