/*
 * Provides the pieces that the service-error data access works with: a shared factory that turns a
 * string triple into a ServiceError.Table, a selector that picks between two SQL variants by
 * provider, closures that return SQL text with its parameter list, a sort key for newest-first
 * order, and three lazy sequences that read DataTable rows. Each sequence walks table.Rows through
 * EnumerateFromFunctions, which is built from a factory, a MoveNext function and a Current
 * function. Each GenerateNext call moves a state field forward and yields one value.
 * GetFreshEnumerator starts a new instance at state 0 over the same table, so every enumeration
 * reads the rows again. Close disposes the row enumerator unless the state is 1 or 4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core.CompilerServices;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;
using ServiceError = BraviNo.FS.CyvaTor.DataAccess.ServiceError;

namespace Bootstrap
{
  internal static class ServiceErrorFunctions
  {
    /// <summary>
    /// Built once in the static constructor by passing ServiceErrorInstanceFromTuple to
    /// Utils.memoize; callers pass a triple of strings and get a Table back.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpFunc<Tuple<string, string, string>, ServiceError.Table> ErrorTableFactory;
    /// <summary>
    /// Because the class has an explicit static constructor, referencing this field from outside
    /// runs that constructor and so builds ErrorTableFactory first.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int InitTrigger;

    static ServiceErrorFunctions()
    {
      ErrorTableFactory = Utils.memoize<Tuple<string, string, string>, ServiceError.Table>(new ServiceError.ServiceErrorTableOps.ServiceErrorInstanceFromTuple());
    }

    [Serializable]
    internal class DbProviderSelector : OptimizedClosures.FSharpFunc<object, object, object>
    {
      public string dbProvider;

      internal DbProviderSelector(string dbProvider)
      {
        this.dbProvider = dbProvider;
      }

      /// <summary>
      /// Returns the first argument when the provider is SQLite and the second otherwise; the
      /// arguments are typed object, so any pair of variants can be chosen this way.
      /// </summary>
      public override object Invoke(object ansi, object tSql)
      {
        return SqlTypeProvider.isUsingSQLite(this.dbProvider) ? ansi : tSql;
      }
    }

    [Serializable]
    internal class MaxRowsQuery : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
    {
      public int maxRows;
      public FSharpList<string> sqlparam;
      public string sqlTemplate;

      internal MaxRowsQuery(int maxRows, FSharpList<string> sqlparam, string sqlTemplate)
      {
        this.maxRows = maxRows;
        this.sqlparam = sqlparam;
        this.sqlTemplate = sqlTemplate;
      }

      /// <summary>
      /// Fills each {0} in the template with maxRows; for example a template ending in "{0}" with
      /// maxRows 50 ends in "50". The parameter list is passed through as it was given. Any literal
      /// brace in the template must be doubled, or string.Format throws FormatException.
      /// </summary>
      public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
      {
        return new Tuple<string, FSharpList<string>>(string.Format(this.sqlTemplate, this.maxRows), this.sqlparam);
      }
    }

    internal class RowEnumeratorFactory : FSharpFunc<Unit, IEnumerator>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public DataRowCollection inputSequence;

      internal RowEnumeratorFactory(DataRowCollection inputSequence)
      {
        this.inputSequence = inputSequence;
      }

      /// <summary>
      /// Returns a new enumerator on each call, so every enumeration built on this factory starts
      /// again at the first row.
      /// </summary>
      public override IEnumerator Invoke(Unit unitVar)
      {
        return this.inputSequence.GetEnumerator();
      }
    }

    [Serializable]
    internal class ErrorRowMoveNext : FSharpFunc<IEnumerator, bool>
    {
      internal ErrorRowMoveNext()
      {
      }

      public override bool Invoke(IEnumerator enumerator)
      {
        return enumerator.MoveNext();
      }
    }

    [Serializable]
    internal class ErrorRowCurrent : FSharpFunc<IEnumerator, DataRow>
    {
      internal ErrorRowCurrent()
      {
      }

      public override DataRow Invoke(IEnumerator enumerator)
      {
        // The cast holds because the underlying enumerator comes from a DataRowCollection, whose
        // items are DataRow objects.
        return (DataRow) enumerator.Current;
      }
    }

    /// <summary>
    /// Lazy sequence over the table's rows. State 0 is not started, 2 is enumerator open, 3 is a
    /// row yielded and 4 is finished. Each step yields a DTO holding only a method name and a flag.
    /// </summary>
    internal sealed class DistinctMethodSequence : GeneratedSequenceBase<ServiceErrorDTO>
    {
      public DataTable table;
      public DataRow row;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<DataRow> @enum;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int state;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ServiceErrorDTO current;

      public DistinctMethodSequence(DataTable table, DataRow row, IEnumerator<DataRow> @enum, int state, ServiceErrorDTO current)
      {
        this.table = table;
        this.row = row;
        this.@enum = @enum;
        this.state = state;
        this.current = current;
      }

      /// <summary>
      /// Returns 1 after storing a value in current and 0 when nothing remains; next is never
      /// assigned. For a table with two rows, the calls go from 0 to 3 (row one), then from 3 to 3
      /// (row two), then from 3 to 4 (return 0). For an empty table, the first call goes straight
      /// from 0 to 4.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<ServiceErrorDTO> next)
      {
        if (this.state == 4)
        {
          this.current = null;
          return 0;
        }
        // From state 0 the row enumerator is created here. From state 3 only the previous row is
        // released, and the existing enumerator is then advanced.
        if (this.state != 2)
        {
          if (this.state == 3)
          {
            this.row = null;
          }
          else
          {
            this.@enum = RuntimeHelpers.EnumerateFromFunctions<IEnumerator, DataRow>(new RowEnumeratorFactory(this.table.Rows), new ErrorRowMoveNext(), new ErrorRowCurrent()).GetEnumerator();
            this.state = 2;
          }
          if (this.@enum.MoveNext())
          {
            this.row = this.@enum.Current;
            this.state = 3;
            // Column 0 becomes the method name and column 1 the flag. Column 1 is parsed from its
            // text, so values other than "True" or "False" throw FormatException. Id and host
            // process id are 0, and the date is the current time, not a stored value.
            this.current = new ServiceErrorDTO(0, 0, this.row.ItemArray[0].ToString(), Convert.ToBoolean(this.row.ItemArray[1].ToString()), "", "", "", DateTime.Now);
            return 1;
          }
        }
        // Reached when the rows run out. Setting state 4 and nulling the enumerator means a later
        // Close does not dispose it a second time.
        this.state = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
        this.@enum = null;
        this.current = null;
        return 0;
      }

      /// <summary>
      /// Disposes the enumerator only if it might still be open, then sets state 4 so that any
      /// later GenerateNext call returns 0 at once.
      /// </summary>
      public override void Close()
      {
        if (this.state != 1 && this.state != 4)
          LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
        this.state = 4;
        this.current = null;
      }

      public override bool CheckClose
      {
        get
        {
          return this.state != 1 && this.state != 4;
        }
      }

      [DebuggerNonUserCode]
      public override ServiceErrorDTO LastGenerated
      {
        get
        {
          return this.current;
        }
      }

      [DebuggerNonUserCode]
      public override IEnumerator<ServiceErrorDTO> GetFreshEnumerator()
      {
        // Starts at state 0 with no row or enumerator, so two enumerations of one sequence keep
        // separate positions over the same table.
        return new DistinctMethodSequence(this.table, null, null, 0, null);
      }
    }

    [Serializable]
    internal class DeleteAllRowsQuery : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
    {
      public ServiceError.Table table;

      internal DeleteAllRowsQuery(ServiceError.Table table)
      {
        this.table = table;
      }

      public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
      {
        // Reads the stored query from the table's sql when invoked rather than when the closure is
        // built.
        return this.table.sql.DeleteAllRows;
      }
    }

    internal class StringRowEnumeratorFactory : FSharpFunc<Unit, IEnumerator>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public DataRowCollection inputSequence;

      internal StringRowEnumeratorFactory(DataRowCollection inputSequence)
      {
        this.inputSequence = inputSequence;
      }

      public override IEnumerator Invoke(Unit unitVar)
      {
        return this.inputSequence.GetEnumerator();
      }
    }

    [Serializable]
    internal class StringRowMoveNext : FSharpFunc<IEnumerator, bool>
    {
      internal StringRowMoveNext()
      {
      }

      public override bool Invoke(IEnumerator enumerator)
      {
        return enumerator.MoveNext();
      }
    }

    [Serializable]
    internal class StringRowCurrent : FSharpFunc<IEnumerator, DataRow>
    {
      internal StringRowCurrent()
      {
      }

      public override DataRow Invoke(IEnumerator enumerator)
      {
        return (DataRow) enumerator.Current;
      }
    }

    /// <summary>
    /// Same state machine as DistinctMethodSequence, but it yields the text of column 0 of each
    /// row. A DBNull there becomes an empty string.
    /// </summary>
    internal sealed class StringSequence : GeneratedSequenceBase<string>
    {
      public DataTable table;
      public DataRow row;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<DataRow> @enum;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int state;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public string current;

      public StringSequence(DataTable table, DataRow row, IEnumerator<DataRow> @enum, int state, string current)
      {
        this.table = table;
        this.row = row;
        this.@enum = @enum;
        this.state = state;
        this.current = current;
      }

      /// <summary>
      /// Follows the same state steps as DistinctMethodSequence.GenerateNext; only the value taken
      /// from each row differs.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<string> next)
      {
        if (this.state == 4)
        {
          this.current = null;
          return 0;
        }
        if (this.state != 2)
        {
          if (this.state == 3)
          {
            this.row = null;
          }
          else
          {
            // The enumerator is built here on the first call, so the table's rows are not read
            // until enumeration begins.
            this.@enum = RuntimeHelpers.EnumerateFromFunctions<IEnumerator, DataRow>(new StringRowEnumeratorFactory(this.table.Rows), new StringRowMoveNext(), new StringRowCurrent()).GetEnumerator();
            this.state = 2;
          }
          if (this.@enum.MoveNext())
          {
            this.row = this.@enum.Current;
            this.state = 3;
            this.current = this.row.ItemArray[0].ToString();
            return 1;
          }
        }
        this.state = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
        this.@enum = null;
        this.current = null;
        return 0;
      }

      public override void Close()
      {
        if (this.state != 1 && this.state != 4)
          LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
        this.state = 4;
        this.current = null;
      }

      public override bool CheckClose
      {
        get
        {
          return this.state != 1 && this.state != 4;
        }
      }

      [DebuggerNonUserCode]
      public override string LastGenerated
      {
        get
        {
          return this.current;
        }
      }

      [DebuggerNonUserCode]
      public override IEnumerator<string> GetFreshEnumerator()
      {
        return new StringSequence(this.table, null, null, 0, null);
      }
    }

    [Serializable]
    internal class CreatedDateTicksKey : FSharpFunc<ServiceErrorDTO, long>
    {
      internal CreatedDateTicksKey()
      {
      }

      /// <summary>
      /// Negating the ticks makes an ascending sort on this key give newest first. For example,
      /// ticks 200 and 100 become -200 and -100, so the entry with 200 sorts first. Ticks are never
      /// negative and are far below long.MaxValue, so the negation cannot overflow.
      /// </summary>
      public override long Invoke(ServiceErrorDTO d)
      {
        return d.createdDate.Ticks * -1L;
      }
    }

    [Serializable]
    internal class DeleteRowByIdQuery : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
    {
      public ServiceError.Table table;

      internal DeleteRowByIdQuery(ServiceError.Table table)
      {
        this.table = table;
      }

      public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
      {
        // Returns the stored delete-by-id query; the id value itself is not added here, so the
        // caller must supply it with the parameters.
        return this.table.sql.DeleteRowById;
      }
    }

    internal class ErrorRowEnumeratorFactory : FSharpFunc<Unit, IEnumerator>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public DataRowCollection inputSequence;

      internal ErrorRowEnumeratorFactory(DataRowCollection inputSequence)
      {
        this.inputSequence = inputSequence;
      }

      public override IEnumerator Invoke(Unit unitVar)
      {
        return this.inputSequence.GetEnumerator();
      }
    }

    [Serializable]
    internal class ErrorRowMoveNextFunction : FSharpFunc<IEnumerator, bool>
    {
      internal ErrorRowMoveNextFunction()
      {
      }

      public override bool Invoke(IEnumerator enumerator)
      {
        return enumerator.MoveNext();
      }
    }

    [Serializable]
    internal class ErrorRowCurrentFunction : FSharpFunc<IEnumerator, DataRow>
    {
      internal ErrorRowCurrentFunction()
      {
      }

      public override DataRow Invoke(IEnumerator enumerator)
      {
        return (DataRow) enumerator.Current;
      }
    }

    /// <summary>
    /// Yields full DTOs from rows whose eight columns are in this order: ID, HostProcessID,
    /// Method, IsWcfMethod, ExceptionType, Error, FullError, CreatedDate.
    /// </summary>
    internal sealed class ServiceErrorDtoSequence : GeneratedSequenceBase<ServiceErrorDTO>
    {
      public DataTable table;
      public DataRow row;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<DataRow> @enum;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int state;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ServiceErrorDTO current;

      public ServiceErrorDtoSequence(DataTable table, DataRow row, IEnumerator<DataRow> @enum, int state, ServiceErrorDTO current)
      {
        this.table = table;
        this.row = row;
        this.@enum = @enum;
        this.state = state;
        this.current = current;
      }

      /// <summary>
      /// Follows the same state steps as DistinctMethodSequence.GenerateNext, but builds every DTO
      /// field from the current row.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<ServiceErrorDTO> next)
      {
        if (this.state == 4)
        {
          this.current = null;
          return 0;
        }
        if (this.state != 2)
        {
          if (this.state == 3)
          {
            this.row = null;
          }
          else
          {
            this.@enum = RuntimeHelpers.EnumerateFromFunctions<IEnumerator, DataRow>(new ErrorRowEnumeratorFactory(this.table.Rows), new ErrorRowMoveNextFunction(), new ErrorRowCurrentFunction()).GetEnumerator();
            this.state = 2;
          }
          if (this.@enum.MoveNext())
          {
            this.row = this.@enum.Current;
            this.state = 3;
            // Id and host process id are parsed from their text, so DBNull (which gives an empty
            // string) or non-numeric values throw FormatException partway through enumeration.
            int id = Convert.ToInt32(this.row.ItemArray[0].ToString());
            int hostProcId = Convert.ToInt32(this.row.ItemArray[1].ToString());
            string methodName = this.row.ItemArray[2].ToString();
            // Convert.ToBoolean on text accepts only "True" or "False", in any letter case, with
            // surrounding whitespace allowed. An empty string from DBNull, or text such as "1",
            // throws FormatException.
            bool isWcfMethod = Convert.ToBoolean(this.row.ItemArray[3].ToString());
            string excType = this.row.ItemArray[4].ToString();
            string error = this.row.ItemArray[5].ToString();
            string fullError = this.row.ItemArray[6].ToString();
            // Unlike the other columns, the date cell is passed as the raw object rather than its
            // text, so DBHelper.getDateValue decides how DBNull and other values are handled.
            DateTime createdDate = DBHelper.getDateValue(this.row.ItemArray[7]);
            this.current = new ServiceErrorDTO(id, hostProcId, methodName, isWcfMethod, excType, error, fullError, createdDate);
            return 1;
          }
        }
        this.state = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
        this.@enum = null;
        this.current = null;
        return 0;
      }

      public override void Close()
      {
        if (this.state != 1 && this.state != 4)
          LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
        this.state = 4;
        this.current = null;
      }

      public override bool CheckClose
      {
        get
        {
          return this.state != 1 && this.state != 4;
        }
      }

      [DebuggerNonUserCode]
      public override ServiceErrorDTO LastGenerated
      {
        get
        {
          return this.current;
        }
      }

      [DebuggerNonUserCode]
      public override IEnumerator<ServiceErrorDTO> GetFreshEnumerator()
      {
        // Starts again at state 0 so that each enumeration rebuilds the DTOs from the table's
        // current rows.
        return new ServiceErrorDtoSequence(this.table, null, null, 0, null);
      }
    }
  }
}
