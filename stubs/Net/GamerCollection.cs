// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.GamerCollection<T>, which MonoGame lacks: the
// read-only list behind NetworkSession.AllGamers / LocalGamers / RemoteGamers (Count, indexer,
// foreach). Only the session adds or removes gamers.
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class GamerCollection<T> : IEnumerable<T> where T : Gamer
    {
        private readonly List<T> gamers = new List<T>();

        internal GamerCollection()
        {
        }

        public int Count
        {
            get { return gamers.Count; }
        }

        public T this[int index]
        {
            get { return gamers[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return gamers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return gamers.GetEnumerator();
        }

        internal void Add(T gamer)
        {
            gamers.Add(gamer);
        }
    }
}
