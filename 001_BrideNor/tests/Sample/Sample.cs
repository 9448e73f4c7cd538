/*
 * Sample types that the host tests load: an enum with power-of-two values, an interface chain, a
 * delegate with a by-ref parameter, and a Counter class with static and instance events,
 * properties and overloaded methods.
 */
using System;

namespace BrideNor.Sample
{
    public enum Color { Red = 1, Green = 2, Blue = 4 }

    public interface INamed
    {
        string Name { get; set; }
    }

    public interface ICounter : INamed
    {
        int Add(int value);
    }

    public delegate int ChangedHandler(string name, int value, ref int total);

    public class Counter : ICounter
    {
        public static event Action<string> Created;

        public event ChangedHandler Changed;

        public Counter() : this("counter") { }

        public Counter(string name)
        {
            Name = name;
            // Every constructor raises the static Created event; the parameterless one raises it
            // with the name counter.
            Created?.Invoke(name);
        }

        public static int Instances { get; set; }

        public string Name { get; set; }

        public int Total { get; private set; }

        public Color Color { get; set; } = Color.Green;

        public object Tag { get; set; }

        public int Add(int value)
        {
            Total += value;
            int total = Total;
            // A Changed handler may replace both the answer and, through ref, the total. With no
            // handler the answer is the new total, so Total 0 plus 5 returns 5.
            int answer = Changed?.Invoke(Name, value, ref total) ?? total;
            Total = total;
            return answer;
        }

        public double Add(double a, double b) => a + b;

        public static string Join(string a, bool upper, DateTime when)
            => (upper ? a.ToUpperInvariant() : a) + "@" + when.ToString("yyyy-MM-dd");

        public static int Sum(int[] values, out int count)
        {
            count = values.Length;
            int sum = 0;
            foreach (int v in values) sum += v;
            return sum;
        }

        public static void Double(ref int value) => value *= 2;

        public static int[,] Grid(int rows, int columns) => new int[rows, columns];

        public static Color[] Palette(Color[] colors) => colors;

        /// <summary>
        /// Doubles the value and wraps Blue back to Red: Red to Green to Blue to Red.
        /// </summary>
        public static Color Next(Color color) => color == Color.Blue ? Color.Red : (Color)((int)color * 2);

        public static string Describe(object value) => value == null ? "null" : value.GetType().Name + ":" + value;

        public void Fail() => throw new InvalidOperationException("Counter failed on purpose");
    }
}
