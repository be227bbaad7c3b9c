namespace MonsterChess.Playback;

/// <summary>
/// Where a runner stands along a path round a menu that avoids the scenery bodies.
/// </summary>
/// <remarks>
/// The path is planned on a grid of cells; each step costs more when it comes close to or
/// lies on a scenery body, and turning adds a further cost. Cells under the menu or off the
/// ground are shut.
/// </remarks>
public sealed class ChaseRoute
{
    /// <summary>The planning grid's cell, in board units.</summary>
    private const int Cell = 2;

    /// <summary>How far the menu is grown before it shuts grid cells.</summary>
    private const double MenuClearance = 2d * Cell;

    /// <summary>How far a scenery body is grown to mark the cells close to it.</summary>
    private const double Breathing = 2d;

    /// <summary>The cost of a plain step.</summary>
    private const int StepCost = 1;

    /// <summary>The cost of stepping onto a cell close to a scenery body.</summary>
    private const int CloseCost = 3;

    /// <summary>The cost of stepping onto a cell on a scenery body.</summary>
    private const int SceneryCost = 400;

    /// <summary>The extra cost of changing direction.</summary>
    private const int TurnCost = 6;

    /// <summary>The widest spacing runners keep along an open route, in board units.</summary>
    private const double GroupGap = 96d;

    /// <summary>The route's corners, in path order.</summary>
    private readonly BoardPoint[] points;

    /// <summary>The distance at which each segment starts.</summary>
    private readonly double[] starts;

    private ChaseRoute(IReadOnlyList<BoardPoint> corners, bool closed = true)
    {
        // A closed route's last leg runs from the final corner back to the first; an open one has
        // one leg fewer.
        points = [.. corners];
        Closed = closed;
        int legs = closed ? points.Length : points.Length - 1;
        starts = new double[legs];
        double from = 0;
        for (int i = 0; i < legs; i++)
        {
            starts[i] = from;
            // Corners that coincide give a zero-length leg, and At would then divide by zero when
            // computing its facing.
            from += points[i].DistanceTo(points[(i + 1) % points.Length]);
        }
        Perimeter = from;
    }

    /// <summary>The route's corners, in path order - a closed route's legs wrap, an open one's do not.</summary>
    public IReadOnlyList<BoardPoint> Points => points;

    /// <summary>
    /// True for a route whose ends meet; an open route's runners walk out and back along it.
    /// </summary>
    public bool Closed { get; }

    /// <summary>The route's full length, in board units.</summary>
    public double Perimeter { get; }

    /// <summary>
    /// The distance one runner travels before its motion repeats, in board units: the whole loop,
    /// or an open route's travel out and back.
    /// </summary>
    public double Period(int count) => this.Closed ? this.Perimeter : 2 * this.Travel(this.Spacing(count), count);

    /// <summary>
    /// The even offset of runner <paramref name="index"/> of <paramref name="count"/>.
    /// </summary>
    public double RunnerOffset(int index, int count) => this.Perimeter * index / count;

    /// <summary>
    /// Where runner <paramref name="index"/> of <paramref name="count"/> stands <paramref name="distance"/>
    /// units further on, and which way it faces - evenly offset on a closed route, or spaced and
    /// bouncing out and back on an open one.
    /// </summary>
    public (BoardPoint, BoardPoint) Runner(int index, int count, double distance)
    {
        if (this.Closed)
        {
            return this.At(distance + this.RunnerOffset(index, count));
        }
        double spacing = this.Spacing(count);
        double forward = this.Travel(spacing, count);
        // A runner's motion repeats every 2 * forward units; with count 1 spacing equals Perimeter
        // and forward stays the full length.
        double along = distance % (2 * forward);
        if (along < 0)
        {
            along += 2 * forward;
        }
        bool returning = along >= forward;
        (BoardPoint position, BoardPoint facing) = this.At((returning ? (2 * forward) - along : along) + (spacing * index));
        // Facing is flipped on the return leg because At always reports the path's forward
        // direction.
        return (position, returning ? facing * -1 : facing);
    }

    /// <summary>
    /// How close runners hold on an open route, closing up when the route is too short for the group gap.
    /// </summary>
    private double Spacing(int count) => Math.Min(GroupGap, this.Perimeter / count);

    /// <summary>
    /// How far the first runner may travel before the last reaches the route's end.
    /// </summary>
    private double Travel(double spacing, int count) => this.Perimeter - (spacing * (count - 1));

    /// <summary>
    /// The route around a rectangular menu: <paramref name="gap"/> round its border, detouring round
    /// the scenery bodies.
    /// </summary>
    /// <param name="scenery">Every body the route may meet.</param>
    /// <param name="ground">The plane's full extent.</param>
    /// <param name="gap">The clear space between the menu's border and the runners.</param>
    /// <param name="upright">The runner's extent when moving vertically, relative to its feet.</param>
    /// <param name="sideways">The runner's extent when moving horizontally, relative to its feet.</param>
    /// <returns>
    /// The plain rectangle when no grid route is found; the grid route's turns when every stretch of it
    /// is clear or every stretch is covered; otherwise the longest clear stretch as an open route.
    /// </returns>
    public static ChaseRoute Around(ChaseRoute.Box menu, IReadOnlyList<ChaseRoute.Box> scenery, ChaseRoute.Box ground, double gap, ChaseRoute.Box upright, ChaseRoute.Box sideways)
    {
        double artWidth = Math.Max(upright.Right - upright.Left, sideways.Right - sideways.Left);
        double artHeight = Math.Max(upright.Bottom - upright.Top, sideways.Bottom - sideways.Top);
        ChaseLoop loop = ChaseLoop.Around(menu.Left, menu.Top, menu.Right, menu.Bottom, gap, artWidth, artHeight);
        BoardPoint[] corners =
        [
            new(loop.Left, loop.Top),
            new(loop.Right, loop.Top),
            new(loop.Right, loop.Bottom),
            new(loop.Left, loop.Bottom),
        ];
        // The menu is grown by MenuClearance so the grid keeps cells next to its border shut as
        // well as those under it.
        Grid grid = new(menu.Grown(MenuClearance), scenery, ground, upright, sideways);
        int[] start = corners.Select(grid.Nearest).ToArray();
        // Any corner with no unshut cell at all means no grid route can exist, so the plain
        // rectangle is used.
        if (start.Any(s => s < 0))
        {
            return new(corners);
        }
        (int left, int top) = grid.CellOf(new BoardPoint(menu.Left, menu.Top));
        (int right, int bottom) = grid.CellOf(new BoardPoint(menu.Right, menu.Bottom));
        int middleX = (left + right) / 2;
        int middleY = (top + bottom) / 2;
        // Each leg is barred from one half-line through the menu's middle column or row, on the
        // far side it must not cross, so it cannot take the short way round the other side.
        Func<int, int, bool>[] cuts = [(x, y) => x == middleX && y > bottom, (x, y) => y == middleY && x < left, (x, y) => x == middleX && y < top, (x, y) => y == middleY && x > right];
        List<int> path = [];
        for (int leg = 0; leg < start.Length; leg++)
        {
            List<int>? step = grid.Path(start[leg], start[(leg + 1) % start.Length], cuts[leg]);
            if (step is null)
            {
                return new(corners);
            }
            // The last cell of each leg is the first of the next, so it is dropped to avoid
            // repeating it.
            path.AddRange(step.Take(step.Count - 1));
        }
        path = ChaseRoute.WithoutSpurs(path);
        List<int>? detour = ChaseRoute.LongestClear(path, grid);
        // A null detour means every cell is clear, or no two clear cells stand together, so the
        // whole loop is kept; otherwise only the longest clear stretch is used as an open route.
        return detour is null ? new ChaseRoute(ChaseRoute.Turns(path.Select(grid.PointOf).ToList())) : new ChaseRoute(ChaseRoute.Ends(detour.Select(grid.PointOf).ToList()), false);
    }

    /// <summary>The first and last points of an open path plus every point where it turns.</summary>
    private static List<BoardPoint> Ends(List<BoardPoint> path)
    {
        List<BoardPoint> ends = [path[0]];
        for (int i = 1; i < path.Count - 1; i++)
        {
            BoardPoint before = path[i - 1];
            BoardPoint at = path[i];
            BoardPoint after = path[i + 1];
            // A point counts as a turn unless its neighbours line up with it on one axis.
            bool straight = (before.X == at.X && at.X == after.X) || (before.Y == at.Y && at.Y == after.Y);
            if (!straight)
            {
                ends.Add(at);
            }
        }
        if (path.Count > 1)
        {
            ends.Add(path[^1]);
        }
        return ends;
    }

    /// <summary>The points of a closed path where it turns; points mid-way along a straight run are dropped.</summary>
    private static List<BoardPoint> Turns(List<BoardPoint> path)
    {
        List<BoardPoint> turns = [];
        for (int i = 0; i < path.Count; i++)
        {
            // Neighbours wrap, so the first and last points are judged against each other too.
            BoardPoint before = path[(i + path.Count - 1) % path.Count];
            BoardPoint after = path[(i + 1) % path.Count];
            BoardPoint at = path[i];
            bool straight = (before.X == at.X && at.X == after.X) || (before.Y == at.Y && at.Y == after.Y);
            if (!straight)
            {
                turns.Add(at);
            }
        }
        return turns;
    }

    /// <summary>
    /// Where a runner standing at <paramref name="distance"/> is, and the unit vector it faces.
    /// </summary>
    /// <param name="distance">Measured from the route's first point, in board units; wrapped on a closed route, clamped on an open one.</param>
    public (BoardPoint, BoardPoint) At(double distance)
    {
        double along = this.Closed ? distance % this.Perimeter : Math.Clamp(distance, 0, this.Perimeter);
        if (along < 0)
        {
            along += this.Perimeter;
        }
        // starts[0] is 0 and along is never negative, so a segment is always found.
        int segment = Array.FindLastIndex(this.starts, s => s <= along);
        BoardPoint from = this.points[segment];
        BoardPoint to = this.points[(segment + 1) % this.points.Length];
        // Facing is the unit vector of the segment.
        BoardPoint facing = (to - from) * (1 / from.DistanceTo(to));
        return (from + (facing * (along - this.starts[segment])), facing);
    }

    /// <summary>
    /// Drops every spur from the path - a step straight back to the cell before - including spurs
    /// across the seam where the closed path wraps.
    /// </summary>
    private static List<int> WithoutSpurs(List<int> path)
    {
        List<int> trimmed = [];
        foreach (int cell in path)
        {
            if (trimmed.Count >= 2 && trimmed[^2] == cell)
            {
                trimmed.RemoveAt(trimmed.Count - 1);
            }
            else
            {
                trimmed.Add(cell);
            }
        }
        // After the linear pass, spurs can remain across the seam where the last cells meet the
        // first; each pass removes one back-and-forth pair there.
        while (trimmed.Count >= 3 && (trimmed[^1] == trimmed[1] || trimmed[^2] == trimmed[0]))
        {
            trimmed.RemoveAt(trimmed[^1] == trimmed[1] ? 0 : trimmed.Count - 1);
            trimmed.RemoveAt(trimmed.Count - 1);
        }
        return trimmed;
    }

    /// <summary>The longest run of consecutive cells on the closed path whose runner does not stand on a
    /// scenery body, for the direction of either adjacent step; the run may continue past the wrap seam.
    /// <c>null</c> where no cell is covered or no two cells in a row are clear.</summary>
    /// <param name="loop">The closed path with no spurs.</param>
    /// <param name="grid">The planning cells.</param>
    private static List<int>? LongestClear(List<int> loop, Grid grid)
    {
        int count = loop.Count;
        bool[] covered = new bool[count];
        for (int j = 0; j < count; j++)
        {
            int before = loop[((j + count) - 1) % count];
            int vertex = loop[j];
            int after = loop[(j + 1) % count];
            // A cell counts as covered if the runner's extent touches scenery for the direction of
            // either step beside it, arriving or leaving.
            covered[j] = grid.Covers(vertex, Vertical(before, vertex, grid)) || grid.Covers(vertex, Vertical(vertex, after, grid));
        }
        // The scan begins just after a covered cell, so a clear run that crosses the seam is
        // gathered whole.
        int start = Array.IndexOf(covered, true);
        if (start < 0 || covered.All(c => c))
        {
            return null;
        }
        List<int> best = [];
        List<int> run = [];
        for (int step = 1; step <= count; step++)
        {
            int j = (start + step) % count;
            if (covered[j])
            {
                run = [];
            }
            else
            {
                run.Add(loop[j]);
                if (run.Count > best.Count)
                {
                    // best takes the run list itself, so later adds to the same run keep growing
                    // it until a covered cell starts a new list.
                    best = run;
                }
            }
        }
        // A single clear cell makes no route to walk, so it counts as fully covered.
        return best.Count > 1 ? best : null;
    }

    /// <summary>
    /// True while <paramref name="from"/> and <paramref name="to"/> share a column - a vertical step.
    /// </summary>
    private static bool Vertical(int from, int to, ChaseRoute.Grid grid) => grid.CellOf(grid.PointOf(from)).X == grid.CellOf(grid.PointOf(to)).X;

    /// <summary>The plane's four cardinal neighbours, in the order the grid's headings use.</summary>
    private static readonly (int, int)[] Directions = [(1, 0), (0, 1), (-1, 0), (0, -1)];

    /// <summary>A rectangular extent - the menu's, the scenery bodies', the ground's, or a runner's off its feet.</summary>
    public readonly record struct Box(double Left, double Top, double Right, double Bottom)
    {
        /// <summary>True if the two boxes overlap.</summary>
        public bool Overlaps(ChaseRoute.Box other) => this.Left < other.Right && this.Right > other.Left && this.Top < other.Bottom && this.Bottom > other.Top;

        /// <summary>This box grown by <paramref name="by"/> on every side.</summary>
        public ChaseRoute.Box Grown(double by) => new(this.Left - by, this.Top - by, this.Right + by, this.Bottom + by);

        /// <summary>This extent carried to a position - feet at <paramref name="feet"/>.</summary>
        public ChaseRoute.Box At(BoardPoint feet) => new(feet.X + this.Left, feet.Y + this.Top, feet.X + this.Right, feet.Y + this.Bottom);
    }

    /// <summary>
    /// The planning grid: each cell marked, separately for a runner moving sideways and upright,
    /// by how close the runner's extent there comes to scenery, the menu and the ground's edges.
    /// </summary>
    private sealed class Grid
    {
        private const byte Free = 0;
        private const byte Close = 1;
        private const byte OnScenery = 2;
        private const byte Shut = 3;

        private readonly double left;
        private readonly double top;
        private readonly int columns;
        private readonly int rows;
        private readonly byte[][] cells;

        public Grid(Box menu, IReadOnlyList<Box> scenery, Box ground, Box upright, Box sideways)
        {
            left = ground.Left;
            top = ground.Top;
            // Cells lie every Cell units from the ground's top-left, with both edges included; a
            // 10-unit width gives 6 columns.
            columns = (int)Math.Floor((ground.Right - ground.Left) / Cell) + 1;
            rows = (int)Math.Floor((ground.Bottom - ground.Top) / Cell) + 1;
            // Index 0 holds marks for sideways motion and index 1 for upright motion, matching
            // direction & 1 in Path.
            cells = [Marks(sideways), Marks(upright)];

            byte[] Marks(Box art)
            {
                byte[] marks = new byte[columns * rows];
                foreach (Box body in scenery)
                {
                    Fill(marks, Under(body.Grown(Breathing), art), Close);
                    // The Close fill comes first and Fill only raises marks, so cells on a body
                    // stay OnScenery.
                    Fill(marks, Under(body, art), OnScenery);
                }
                Fill(marks, Under(menu, art), Shut);
                // These are the feet positions whose extent would pass a ground edge, so those
                // cells are shut.
                foreach (Box outside in Outside(ground.Left - art.Left, ground.Top - art.Top, ground.Right - art.Right, ground.Bottom - art.Bottom))
                {
                    Fill(marks, outside, Shut);
                }
                return marks;
            }
        }

        /// <summary>True where a runner at <paramref name="cell"/> stands on a scenery body or worse.</summary>
        public bool Covers(int cell, bool upright) => cells[upright ? 1 : 0][cell] >= OnScenery;

        /// <summary>The board position of a cell.</summary>
        public BoardPoint PointOf(int cell) => new(left + cell % columns * Cell, top + cell / columns * Cell);

        /// <summary>The column and row nearest a board position.</summary>
        public (int X, int Y) CellOf(BoardPoint point) => ((int)Math.Round((point.X - left) / Cell), (int)Math.Round((point.Y - top) / Cell));

        /// <summary>
        /// The cell nearest <paramref name="point"/>, preferring free cells, then close ones, then those
        /// on scenery; -1 where every cell is shut.
        /// </summary>
        public int Nearest(BoardPoint point)
        {
            foreach (byte allowed in new[] { Free, Close, OnScenery })
            {
                int best = -1;
                double bestDistance = double.MaxValue;
                for (int i = 0; i < columns * rows; i++)
                {
                    double distance = PointOf(i).DistanceTo(point);
                    // A cell must meet the allowance in both orientations, since a runner may
                    // leave it either way.
                    if (cells[0][i] <= allowed && cells[1][i] <= allowed && distance < bestDistance)
                    {
                        best = i;
                        bestDistance = distance;
                    }
                }
                if (best >= 0)
                {
                    return best;
                }
            }
            return -1;
        }

        /// <summary>
        /// The cheapest path of cells from <paramref name="from"/> to <paramref name="to"/>, never entering
        /// a cell <paramref name="cut"/> rejects; <c>null</c> where none exists.
        /// </summary>
        public List<int>? Path(int from, int to, Func<int, int, bool> cut)
        {
            int states = columns * rows * Directions.Length;
            int[] cost = new int[states];
            int[] cameFrom = new int[states];
            Array.Fill(cost, int.MaxValue);
            PriorityQueue<int, int> open = new();
            int toX = to % columns;
            int toY = to / columns;
            for (int i = 0; i < Directions.Length; i++)
            {
                // Each search state is a cell together with the heading used to reach it; the
                // start is seeded with every heading at cost zero so the first step is never
                // charged as a turn.
                int state = from * Directions.Length + i;
                cost[state] = 0;
                cameFrom[state] = -1;
                open.Enqueue(state, Estimate(from));
            }
            while (open.TryDequeue(out int current, out int priority))
            {
                int cell = current / Directions.Length;
                int heading = current % Directions.Length;
                // The queue can hold outdated entries; an entry whose cost exceeds the best
                // recorded for its state is skipped.
                if (priority - Estimate(cell) > cost[current])
                {
                    continue;
                }
                if (cell == to)
                {
                    return Unwind(cameFrom, current);
                }
                int x = cell % columns;
                int y = cell / columns;
                for (int direction = 0; direction < Directions.Length; direction++)
                {
                    int nextX = x + Directions[direction].Item1;
                    int nextY = y + Directions[direction].Item2;
                    if (nextX < 0 || nextY < 0 || nextX >= columns || nextY >= rows || cut(nextX, nextY))
                    {
                        continue;
                    }
                    int next = nextY * columns + nextX;
                    // Directions alternate horizontal and vertical, so direction & 1 chooses the
                    // sideways or upright marks.
                    byte[] marks = cells[direction & 1];
                    bool turning = direction != heading && cameFrom[current] >= 0;
                    // A turn leaves the runner standing at the current cell in the new
                    // orientation, so that cell must also be open in it.
                    if (marks[next] == Shut || (turning && marks[cell] == Shut))
                    {
                        continue;
                    }
                    // A turn adds TurnCost plus the current cell's cost in the new orientation,
                    // minus one plain step; on a free cell the turn costs TurnCost extra.
                    int step = Cost(marks[next]) + (turning ? TurnCost + Cost(marks[cell]) - StepCost : 0);
                    int nextState = next * Directions.Length + direction;
                    int total = cost[current] + step;
                    if (total < cost[nextState])
                    {
                        cost[nextState] = total;
                        cameFrom[nextState] = current;
                        open.Enqueue(nextState, total + Estimate(next));
                    }
                }
            }
            return null;

            // Manhattan distance to the target, which never overstates the cost since every step
            // costs at least StepCost.
            int Estimate(int at) => Math.Abs(toX - at % columns) + Math.Abs(toY - at / columns);
        }

        private static int Cost(byte mark) => mark switch
        {
            OnScenery => SceneryCost,
            Close => CloseCost,
            _ => StepCost,
        };

        private static List<int> Unwind(int[] cameFrom, int state)
        {
            List<int> path = [];
            for (int at = state; at >= 0; at = cameFrom[at])
            {
                // The heading is divided out, leaving only the cells of the path.
                path.Add(at / Directions.Length);
            }
            path.Reverse();
            return path;
        }

        /// <summary>The feet positions at which a runner of extent <paramref name="art"/> overlaps <paramref name="box"/>.</summary>
        private static Box Under(Box box, Box art) => new(box.Left - art.Right, box.Top - art.Bottom, box.Right - art.Left, box.Bottom - art.Top);

        /// <summary>The four half-planes beyond the given bounds.</summary>
        private static Box[] Outside(double minX, double minY, double maxX, double maxY) =>
        [
            new(double.MinValue, double.MinValue, minX, double.MaxValue),
            new(maxX, double.MinValue, double.MaxValue, double.MaxValue),
            new(double.MinValue, double.MinValue, double.MaxValue, minY),
            new(double.MinValue, maxY, double.MaxValue, double.MaxValue),
        ];

        /// <summary>Raises every cell strictly inside <paramref name="range"/> to at least <paramref name="mark"/>.</summary>
        private void Fill(byte[] marks, Box range, byte mark)
        {
            // The range is limited to one cell beyond the grid before flooring, so values near
            // double.MinValue or MaxValue stay within int range; the + 1 and - 1 make the bounds
            // strict, leaving cells exactly on an edge unmarked.
            int firstColumn = Math.Max(0, (int)Math.Floor((Math.Max(range.Left, left - Cell) - left) / Cell) + 1);
            int lastColumn = Math.Min(columns - 1, (int)Math.Ceiling((Math.Min(range.Right, left + columns * Cell) - left) / Cell) - 1);
            int firstRow = Math.Max(0, (int)Math.Floor((Math.Max(range.Top, top - Cell) - top) / Cell) + 1);
            int lastRow = Math.Min(rows - 1, (int)Math.Ceiling((Math.Min(range.Bottom, top + rows * Cell) - top) / Cell) - 1);
            for (int row = firstRow; row <= lastRow; row++)
            {
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    int i = row * columns + column;
                    // Marks are only raised, so the order of fills cannot lower a stricter mark.
                    marks[i] = Math.Max(marks[i], mark);
                }
            }
        }
    }
}
