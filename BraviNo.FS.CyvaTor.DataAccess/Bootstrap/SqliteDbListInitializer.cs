/*
 * Installs a lazily built SQLiteDBList as the shared instance and supplies a sequence over that
 * list's instance keys. The static constructor wraps SqliteDbListFactory in a lazy value, so no
 * list exists until that value is first read. InstanceKeySequence opens the key enumerator on its
 * first step, yields one key per step and disposes the enumerator when the keys run out or when it
 * is closed.
 */
using System.Collections.Generic;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using BraviNo.FS.CyvaTor.DataAccess;

namespace Bootstrap
{
    internal static class SqliteDbListInitializer
    {
        /// <summary>
        /// Any access to this field runs the static constructor first, which is what installs the
        /// lazy instance.
        /// </summary>
        internal static int InitTrigger;

        static SqliteDbListInitializer()
        {
            // The list is built lazily, on first access to the value rather than here.
            SQLiteDBList._instance = LazyExtensions.Create<SQLiteDBList>(new SqliteDbListFactory());
            // Set only after _instance has been assigned.
            SQLiteDBList.InitState = 2;
        }

        internal class SqliteDbListFactory : FSharpFunc<Unit, SQLiteDBList>
        {
            internal SqliteDbListFactory()
            {
            }

            /// <summary>
            /// The lazy value calls this when it is first read; the unit argument is not used.
            /// </summary>
            public override SQLiteDBList Invoke(Unit unitVar0)
            {
                return new SQLiteDBList();
            }
        }

        /// <summary>
        /// Same state machine as RowPairSequence, yielding each key of DbList.instances. Reading
        /// instances.Value forces its lazy creation on the first step.
        /// </summary>
        internal sealed class InstanceKeySequence : GeneratedSequenceBase<string>
        {
            public SQLiteDBList DbList;
            public string InstanceKey;
            public IEnumerator<string> enumerator;
            public int State;
            public string current;

            public InstanceKeySequence(SQLiteDBList dbList, string instanceKey, IEnumerator<string> enumerator, int state, string current)
            {
                DbList = dbList;
                InstanceKey = instanceKey;
                this.enumerator = enumerator;
                State = state;
                this.current = current;
            }

            public override int GenerateNext(ref IEnumerable<string> next)
            {
                if (State != 4)
                {
                    // Example trace: the first call finds State 0, opens the enumerator, sets
                    // State 2, gets a key, sets State 3 and returns 1. Later calls find State 3,
                    // clear InstanceKey and advance. A call that finds State 2 ends the sequence
                    // instead of advancing.
                    bool interrupted = State == 2;
                    if (State == 3)
                    {
                        InstanceKey = null;
                    }
                    else if (!interrupted)
                    {
                        // Iterates the live key collection, so the instances dictionary must not
                        // change while the sequence is being read.
                        IEnumerable<string> keys = DbList.instances.Value.Keys;
                        enumerator = keys.GetEnumerator();
                        State = 2;
                    }
                    if (!interrupted && enumerator.MoveNext())
                    {
                        InstanceKey = enumerator.Current;
                        State = 3;
                        current = InstanceKey;
                        return 1;
                    }
                    // Once the keys run out, the enumerator is disposed and cleared, so a later
                    // Close has nothing left to release.
                    State = 4;
                    if (enumerator != null)
                    {
                        enumerator.Dispose();
                    }
                    enumerator = null;
                }
                current = null;
                return 0;
            }

            public override void Close()
            {
                // Disposes only if the sequence started and has not finished. State 1 is never set
                // in this class, and calling Close again does nothing more.
                if (State != 1 && State != 4)
                {
                    State = 4;
                    if (enumerator != null)
                    {
                        enumerator.Dispose();
                    }
                }
                State = 4;
                current = null;
            }

            public override bool CheckClose
            {
                get { return State != 1 && State != 4; }
            }

            public override string LastGenerated
            {
                get { return current; }
            }

            /// <summary>
            /// Each new enumeration starts at state 0 on the same DbList and reads its keys again.
            /// </summary>
            public override IEnumerator<string> GetFreshEnumerator()
            {
                return new InstanceKeySequence(DbList, null, null, 0, null);
            }
        }
    }
}
