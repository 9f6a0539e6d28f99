/*
 * Measures how unpredictable a sequence of discrete states is, scaled by log2 of the state count
 * V. The two static helpers turn raw values into state indices, using either a fixed ±E band or
 * the data's own min–max range. Each returns a boxed (stateNow, stateNext) tuple, which callers
 * unpack and pass to the constructor. The constructor builds start-state shares and a
 * row-normalised transition matrix, then computes a Markov (conditional) entropy and a plain
 * entropy of the start states.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SurfaceAnalyzer
{
    public class Entropy
    {
        public int[] StateNow;
        /// <summary>
        /// Entry i lists the states that sample i moves to and pairs with StateNow[i], so this
        /// array must be at least as long as StateNow.
        /// </summary>
        public List<int>[] StateNext;
        public int V { get; private set; }
        public double E { get; private set; }
        public double Entropy_Markov { get; private set; }
        public double Entropy_noMarkov { get; private set; }

        public Entropy(int V, double E, int[] stateNow, List<int>[] stateNext)
        {
            StateNow = (int[])stateNow.Clone();
            StateNext = (List<int>[])stateNext.Clone();
            this.V = V;
            this.E = E;

            // Dividing by log2 V makes a uniform spread over all V states score 1; for example, V
            // = 4 gives logNum = 2.
            var logNum = Math.Log(V, 2);
            double sigmaMarkov = 0;
            double sigmaNoMarkov = 0;

            var pBorn = PBorn(stateNow);
            var pNow = PChange(stateNow, stateNext);

            for (int j = 0; j < V; j++)
            {
                for (int i = 0; i < V; i++)
                {
                    // Zero terms are skipped because p·log p tends to 0, while Math.Log(0) is
                    // negative infinity and 0 times that is NaN.
                    if (pNow[j, i] != 0 && pBorn[j] != 0)
                    {
                        sigmaMarkov += pBorn[j] * pNow[j, i] * Math.Log(pNow[j, i], 2);

                    }
                }
                if (pBorn[j] != 0)
                {
                    sigmaNoMarkov += pBorn[j] * Math.Log(pBorn[j], 2);
                }
            }



            Entropy_Markov = -1 / logNum * sigmaMarkov;
            Entropy_noMarkov = -1 / logNum * sigmaNoMarkov;
        }

        private double[] PBorn(int[] stateNow)//初期状態分布
        {
            var pBorn = new double[V];
            for (int i = 0; i < V; i++)
            {
                // Share of samples in state i: states {0, 1, 1, 3} with V = 4 give {0.25, 0.5, 0,
                // 0.25}.
                pBorn[i] = (double)stateNow.Where(x => x == i).Count() / stateNow.Count();
            }

            return pBorn;
        }

        private double[,] PChange(int[] stateNow, List<int>[] stateNext)//状態遷移行列
        {
            var p = new double[V, V];
            var count_matrix = new double[V, V];

            for (int i = 0; i < stateNow.Count(); i++)//値の比較
            {
                foreach (var next in stateNext[i])
                {
                    // Each sample adds a total weight of 1 to its row, split evenly over its next
                    // states: a sample in state 2 with next states {1, 3} adds 0.5 to [2,1] and
                    // 0.5 to [2,3].
                    count_matrix[stateNow[i], next] += 1d / stateNext[i].Count;//端点が重なることはありえないため、重複はないとする
                }
            }

            for (int j = 0; j < V; j++)
            {
                var sum = 0d;

                for (int i = 0; i < V; i++)
                {
                    sum += count_matrix[j, i];
                }//推移確率の総和分母

                for (int i = 0; i < V; i++)
                {
                    // A row with no weight stays all zeros, and the constructor's zero checks skip
                    // it. This happens when the state never starts a transition or its samples
                    // only have empty next lists.
                    if (sum == 0d)
                    {
                        break;
                    }
                    p[j, i] = count_matrix[j, i] / sum;
                }

            }

            return p;
        }

        internal static object GetState_Dorlevio(double[] valueNow, List<double>[] valueNext, int V, double E)
        {
            int[] stateNow = new int[valueNow.Length];
            List<int>[] stateNext = new List<int>[valueNow.Length];

            double Emin = -1 * E;

            // V - 2 equal bins between -E and E give states 1 to V - 2; values below -E get 0 and
            // values at or above E get V - 1. Example with V = 4 and E = 1: the width is 1, so
            // -0.5 → 1, 0.3 → 2, 1 → 3 and -2 → 0.
            var divnum = 2 * E / (V - 2);

            int GetState(double value)
            {
                if (Emin > value)
                {
                    return 0;
                }
                else if (E <= value)
                {
                    return V - 1;
                }
                else
                {
                    for (int i = 0; i < V; i++)
                    {
                        var a = Emin + divnum * i;
                        var b = Emin + divnum * (i + 1);

                        if (a <= value && value < b)
                        {
                            return i + 1;
                        }
                    }
                    return -1;
                }
            }
            ;

            for (int j = 0; j < valueNow.Length; j++)
            {
                stateNow[j] = GetState(valueNow[j]);//初期値の添字取り出し
                stateNext[j] = new List<int>();//各行の状態遷移添字保存用


                foreach (var now in valueNext[j])
                {
                    stateNext[j].Add(GetState(now));
                }
            }

            // Boxed as object, so callers must cast the result to (int[], List<int>[]).
            return (stateNow, stateNext);
        }

        internal static object GetState_Page(List<double> list, int V)
        {
            int[] stateNow = new int[list.Count];
            List<int>[] stateNext = new List<int>[list.Count];

            double maxNum = list.Max();
            double minNum = list.Min();

            // V equal bins span min to max. Example: list {0, 5, 10} with V = 2 gives width 5, so
            // 0 → 0 and 5 → 1, while 10 fails every upper bound and is caught by the last-bin
            // branch → 1.
            var divnum = (maxNum - minNum) / V;

            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < V; j++)
                {
                    var lower = minNum + divnum * j;
                    var upper = minNum + divnum * (j + 1);
                    if (lower <= list[i] && list[i] < upper)
                    {
                        stateNow[i] = j;
                    }
                    else if (j == V - 1 && list[i] >= upper)
                    {
                        // If all values are equal, the width is 0 and every bin is empty, so each
                        // value lands here in state V - 1.
                        stateNow[i] = V - 1;
                    }
                }
            }

            for (int i = 0; i < list.Count; i++)
            {
                int next;

                if (i + 1 >= list.Count)
                {
                    // The last sample's successor wraps round to the first, so the sequence is
                    // treated as cyclic and each sample gets exactly one next state.
                    next = stateNow[0];
                }
                else
                {
                    next = stateNow[i + 1];
                }
                stateNext[i] = new List<int>();
                stateNext[i].Add(next);
            }
            return (stateNow, stateNext);
        }
    }
}
