/*
 * Turns the rows of a DataTable into a lazily generated sequence of ProcessStatisticsDTO values,
 * and supplies small function objects used to build statistics queries. ProcessStatisticsSequence
 * builds a row enumerator from RowEnumeratorFactory, RowEnumeratorMoveNext and CurrentRowSelector,
 * then converts one row on each GenerateNext call. The query objects return SQL text paired with a
 * parameter list. SqlDialectSelector picks one of two values by database provider, and
 * MemoizedInstance wraps the Table factory in Utils.memoize, keyed by a three-string tuple.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core.CompilerServices;

namespace Bootstrap
{
  internal static class ProcessStatisticsHelpers
  {
    /// <summary>
    /// Built once when the class is first used, so every caller shares this one memoized wrapper
    /// rather than getting a fresh one.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly static FSharpFunc<Tuple<string,string,string>,BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics.Table> MemoizedInstance = BraviNo.FS.CyvaTor.Common.Utils.memoize<Tuple<string,string,string>,BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics.Table>(new BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics.ProcessStatisticsTableOps.ProcessTableTupleFactory());

    [Serializable]
    internal class SqlDialectSelector : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<object,object,object>
    {
      public string dbProvider;

      internal SqlDialectSelector(string dbProvider) { this.dbProvider = dbProvider; }

      /// <summary>
      /// Returns the first argument when the provider is SQLite and the second otherwise. Both
      /// arguments are already evaluated, so this only chooses between them.
      /// </summary>
      public override object Invoke(object ansi, object tSql)
      {
        if (BraviNo.FS.CyvaTor.DataAccess.SqlTypeProvider.isUsingSQLite(dbProvider))
        {
          return ansi;
        }
        return tSql;
      }
    }

    [Serializable]
    internal class CountRowsQuery : Microsoft.FSharp.Core.FSharpFunc<Unit,Tuple<string,FSharpList<string>>>
    { 
      public BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics.Table x;
      
      internal CountRowsQuery(BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics.Table x) { this.x = x; } 
      
      /// <summary>
      /// Hands back the table's prepared count query and its parameters unchanged.
      /// </summary>
      public override Tuple<string,FSharpList<string>> Invoke(Unit unitVar0)
      {
        return x.sql.CountRows;
      }
    }
    
    [Serializable]
    internal class MaxRowsQuery : Microsoft.FSharp.Core.FSharpFunc<Unit,Tuple<string,FSharpList<string>>>
    { 
      public FSharpList<string> sqlParams;
      
      public string sqlTemplate;
      
      public int max;
      
      internal MaxRowsQuery(FSharpList<string> sqlParams, string sqlTemplate, int max) { this.sqlParams = sqlParams;this.sqlTemplate = sqlTemplate;this.max = max; } 
      
      public override Tuple<string,FSharpList<string>> Invoke(Unit unitVar0)
      {
        // The limit is substituted into placeholder {0}. For example, a template "... LIMIT {0}"
        // with max 50 becomes "... LIMIT 50", and sqlParams pass through untouched.
        return new Tuple<string,FSharpList<string>>(string.Format(sqlTemplate, max), sqlParams);
      }
    }
    
    /// <summary>
    /// These three objects are passed together to EnumerateFromFunctions. The first opens an
    /// enumerator over the rows, the second advances it, and the third reads the current row.
    /// </summary>
    internal class RowEnumeratorFactory : Microsoft.FSharp.Core.FSharpFunc<Unit,System.Collections.IEnumerator>
    { 
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public DataRowCollection inputSequence;
      
      internal RowEnumeratorFactory(DataRowCollection inputSequence) { this.inputSequence = inputSequence; } 
      
      public override IEnumerator Invoke(Unit unitVar)
      {
        return inputSequence.GetEnumerator();
      }
    }

    [Serializable]
    internal class RowEnumeratorMoveNext : Microsoft.FSharp.Core.FSharpFunc<System.Collections.IEnumerator,bool>
    { 
      internal RowEnumeratorMoveNext() { } 
      public override bool Invoke(IEnumerator enumerator)
      {
        return enumerator.MoveNext();
      }
    }
    
    [Serializable]
    internal class CurrentRowSelector : Microsoft.FSharp.Core.FSharpFunc<System.Collections.IEnumerator,System.Data.DataRow>
    { 
      internal CurrentRowSelector() { } 
      public override DataRow Invoke(IEnumerator enumerator)
      {
        // The cast expects each item from the row collection to be a DataRow.
        return (DataRow)(enumerator.Current);
      }
    }
    
    /// <summary>
    /// State in pc: 0 means not started, 2 means the enumerator was just opened, 3 means a row was
    /// yielded, and 4 means done. Only states other than 1 and 4 hold an enumerator that needs
    /// disposing.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class ProcessStatisticsSequence : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<BraviNo.FS.CyvaTor.DataAccess.ProcessStatisticsDTO>
    { 
      public DataTable dt;
      public DataRow row;
      
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public IEnumerator<DataRow> @enum;
      
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public int pc;
      
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public BraviNo.FS.CyvaTor.DataAccess.ProcessStatisticsDTO current;
      
      public ProcessStatisticsSequence(DataTable dt, DataRow row, IEnumerator<DataRow> @enum, int pc, BraviNo.FS.CyvaTor.DataAccess.ProcessStatisticsDTO current) { this.dt = dt;this.row = row;this.@enum = @enum;this.pc = pc;this.current = current; } 

      public override int GenerateNext(ref IEnumerable<BraviNo.FS.CyvaTor.DataAccess.ProcessStatisticsDTO> next)
      {
        // Once finished, further calls keep returning 0 with no current value.
        if (pc == 4)
        {
          current = null;
          return 0;
        }
        // If the call starts in state 2, the code skips advancing and falls through to disposal,
        // ending the sequence.
        bool finished = pc == 2;
        if (pc == 3)
        {
          // On resuming after a yield, the previous row is released before the next MoveNext.
          row = null;
        }
        else if (!finished)
        {
          // Runs only on the first call from state 0, and opens the enumerator over dt.Rows at
          // that moment.
          @enum = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.EnumerateFromFunctions<IEnumerator,DataRow>(new RowEnumeratorFactory(dt.Rows), new RowEnumeratorMoveNext(), new CurrentRowSelector()).GetEnumerator();
          pc = 2;
        }
        if (!finished && @enum.MoveNext())
        {
          row = @enum.Current;
          pc = 3;
          // Columns are read by position, not name: 0 ID, 1 host process ID, 2 processor time, 3
          // working set, 4 created date. Reordering the query's select list breaks this mapping.
          int id = Convert.ToInt32(row.ItemArray[0].ToString());
          int hostProcId = Convert.ToInt32(row.ItemArray[1].ToString());
          double processorTime = Convert.ToDouble(row.ItemArray[2].ToString());
          double workingSet = Convert.ToDouble(row.ItemArray[3].ToString());
          DateTime createdDate = BraviNo.FS.CyvaTor.DataAccess.DBHelper.getDateValue(row.ItemArray[4]);
          current = new BraviNo.FS.CyvaTor.DataAccess.ProcessStatisticsDTO(id, hostProcId, processorTime, workingSet, createdDate);
          // Returning 1 tells the caller that current holds a new element. State 3 makes the next
          // call resume by advancing.
          return 1;
        }
        // Reached when the rows run out. The enumerator is disposed and cleared so that Close does
        // not dispose it again.
        pc = 4;
        Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(@enum);
        @enum = null;
        pc = 4;
        current = null;
        return 0;
      }

      public override void Close()
      {
        // Close disposes only when the enumerator is still live, then always leaves the sequence
        // finished with no current value.
        if (pc != 1 && pc != 4)
        {
          pc = 4;
          Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(@enum);
        }
        pc = 4;
        current = null;
      }

      public override bool CheckClose
      {
        get
        {
          return pc != 1 && pc != 4;
        }
      }
      
      public override BraviNo.FS.CyvaTor.DataAccess.ProcessStatisticsDTO LastGenerated
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return current;
        }
      }

      [System.Diagnostics.DebuggerNonUserCode]
      public override IEnumerator<BraviNo.FS.CyvaTor.DataAccess.ProcessStatisticsDTO> GetFreshEnumerator()
      {
        // Each fresh enumerator starts at state 0 over the same DataTable, so every enumeration
        // re-reads dt.Rows independently.
        return new ProcessStatisticsSequence(dt, null, null, 0, null);
      }
    }
  }
}
