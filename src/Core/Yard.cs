/*
 * Turns the game's squares into a grid of columns and rows and matches spots in the yard to
 * squares. The constructor fixes column centres once, grouping squares by X rounded to two places
 * and averaging each group, and nothing changes afterwards. ColumnOf and ColumnAt read those
 * centres. SquareAt finds the square nearest a spot by X and Z, and PlaceAt turns it into a row
 * and column through PlaceOf.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DefenseManager.Core
{
    /// <summary>
    /// What a map's yard talks about: where its columns of squares are, what is on its wall, and
    /// how far apart two spots can be and still be taken as the same spot.
    /// </summary>
    public sealed class Yard
    {
        /// <summary>How far apart two spots can be, in spots, and still be called the same spot.</summary>
        public const double MatchDistance = 0.5;

        /// <summary>
        /// Column centres in ascending X, one for each distinct X rounded to two places.
        /// </summary>
        private readonly double[] _columns;

        public Yard(IReadOnlyList<YardSquare> squares, IReadOnlyList<WallFeature> wall)
        {
            Squares = squares;
            Wall = wall;
            // Squares at X 2.001 and 2.003 both round to 2.00 and make one column centred at
            // 2.002; a square at 2.008 rounds to 2.01 and makes another.
            _columns = squares
                .GroupBy(square => Math.Round(square.X, 2))
                .Select(column => column.Average(square => square.X))
                .OrderBy(x => x)
                .ToArray();
            // The largest Row value rather than a count of distinct rows, so it equals the number
            // of rows only when they run from 1 without gaps.
            Rows = squares.Count == 0 ? 0 : squares.Max(square => square.Row);
        }

        /// <summary>Every square in the map, bought or not.</summary>
        public IReadOnlyList<YardSquare> Squares { get; }

        /// <summary>What stands on the yard's wall.</summary>
        public IReadOnlyList<WallFeature> Wall { get; }

        /// <summary>How many columns of squares there are.</summary>
        public int Columns => _columns.Length;

        /// <summary>How many rows of squares there are; 0 for a yard with none.</summary>
        public int Rows { get; }

        /// <summary>Which column of squares a position lies nearest, 1 being the one with the lowest X.</summary>
        public int ColumnOf(double x)
        {
            // With no columns the loop never runs and 1 is returned.
            int nearest = 0;
            for (int i = 1; i < _columns.Length; i++)
            {
                // Strict less-than keeps the lower column on a tie: with columns at 0 and 2, x = 1
                // gives column 1.
                if (Math.Abs(_columns[i] - x) < Math.Abs(_columns[nearest] - x))
                    nearest = i;
            }
            return nearest + 1;
        }

        /// <summary>The column a position is at, counted in column spacings from the first, so a
        /// position between two columns gets a fraction; 1 for a yard of fewer than two columns.</summary>
        public double ColumnAt(double x)
        {
            if (_columns.Length < 2)
                return 1.0;
            // The spacing is averaged over the whole span: columns at 0, 2 and 6 give spacing 3,
            // so x = 6 gives 3.0 but x = 2 gives about 1.67.
            double spacing = (_columns[_columns.Length - 1] - _columns[0]) / (_columns.Length - 1);
            return 1.0 + (x - _columns[0]) / spacing;
        }

        /// <summary>Which column and row a square is on, by where it stands.</summary>
        public GridPlace PlaceOf(YardSquare square) => new(square.Row, ColumnOf(square.X));

        /// <summary>The square nearest to a spot, if it is within MatchDistance of it; otherwise null.</summary>
        public YardSquare SquareAt(Spot spot)
        {
            YardSquare nearest = null;
            // Starts at the squared limit, 0.25, so only squares within 0.5 of the spot can match;
            // squared distances are compared, so no square root is needed.
            double nearestDistance = MatchDistance * MatchDistance;
            for (int i = 0; i < Squares.Count; i++)
            {
                YardSquare square = Squares[i];
                double dx = square.X - spot.X;
                double dz = square.Z - spot.Z;
                double distance = dx * dx + dz * dz;
                // Not-greater rather than less lets a square exactly at the limit match, and on
                // equal distances the later square in the list wins.
                if (!(distance > nearestDistance))
                {
                    nearest = square;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        /// <summary>The column and row of the square a spot stands on, or null when no square is
        /// close enough to it.</summary>
        public GridPlace? PlaceAt(Spot spot)
        {
            YardSquare square = SquareAt(spot);
            return square == null ? null : PlaceOf(square);
        }
    }
}
