/*
 * Wraps WCF operation invokers so that caller-supplied F# callbacks run around each operation
 * call. TracingInvokerFactory is an F# function from invoker to invoker, and
 * createTraceOpsBehavior hands it to TracingOperationBehavior. Each TracingInvoker calls the
 * before callback with the instance and inputs and ignores any exception it throws. It then
 * delegates to the wrapped invoker. Afterwards it calls the after callback once with the instance,
 * return value, inputs, optional exception and elapsed milliseconds, and rethrows any exception
 * from the wrapped invoker.
 */
using System;
using System.Diagnostics;
using System.ServiceModel.Dispatcher;
using Microsoft.FSharp.Core;
using BeforeInvokeFunc = Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<object[], Microsoft.FSharp.Core.Unit>>;
using AfterInvokeFunc = Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<object[], Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpOption<System.Exception>, Microsoft.FSharp.Core.FSharpFunc<long, Microsoft.FSharp.Core.Unit>>>>>;

namespace BraviNo.FS.CyvaTor.WCFCustomizations
{
    public static class TracingInvokerOps
    {
        public static IOperationInvoker createTraceInvoker(BeforeInvokeFunc f_beforeInvoke,
                                                           AfterInvokeFunc f_afterInvoke,
                                                           IOperationInvoker previousInvoker)
        {
            return new TracingInvoker(f_beforeInvoke, f_afterInvoke, previousInvoker);
        }

        public static TracingOperationBehavior createTraceOpsBehavior(BeforeInvokeFunc f_beforeInvoke,
                                                                      AfterInvokeFunc f_afterInvoke)
        {
            return new TracingOperationBehavior(new TracingInvokerFactory(f_beforeInvoke, f_afterInvoke));
        }

        internal sealed class TracingInvoker : IOperationInvoker
        {
            public BeforeInvokeFunc f_beforeInvoke;
            public AfterInvokeFunc f_afterInvoke;
            public IOperationInvoker previousInvoker;

            public TracingInvoker(BeforeInvokeFunc f_beforeInvoke, AfterInvokeFunc f_afterInvoke, IOperationInvoker previousInvoker)
            {
                this.f_beforeInvoke = f_beforeInvoke;
                this.f_afterInvoke = f_afterInvoke;
                this.previousInvoker = previousInvoker;
            }

            public object[] AllocateInputs()
            {
                return previousInvoker.AllocateInputs();
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                object returnVal = null;
                bool failed = false;
                Stopwatch sw = new Stopwatch();
                outputs = null;
                try
                {
                    try
                    {
                        try
                        {
                            // Both curried arguments are applied in one call. Exceptions from the
                            // before callback are discarded so that tracing cannot stop the
                            // operation.
                            FSharpFunc<object, object[]>.InvokeFast(f_beforeInvoke, instance, inputs);
                        }
                        catch (Exception)
                        {
                        }
                        // The stopwatch starts after the before callback, so the elapsed time
                        // covers only the wrapped invoker.
                        sw.Start();
                        object[] innerOutputs;
                        object innerResult = previousInvoker.Invoke(instance, inputs, out innerOutputs);
                        sw.Stop();
                        outputs = innerOutputs;
                        returnVal = innerResult;
                    }
                    catch (Exception ex)
                    {
                        sw.Stop();
                        failed = true;
                        // On failure returnVal is still null, and the exception is passed as Some
                        // so the callback can tell failure from a null result.
                        FSharpFunc<object, object>.InvokeFast(f_afterInvoke, instance, returnVal, inputs, FSharpOption<Exception>.Some(ex), sw.ElapsedMilliseconds);
                        throw;
                    }
                    return returnVal;
                }
                finally
                {
                    // The failed flag keeps the finally block from reporting a call that the catch
                    // block already reported.
                    if (!failed)
                        FSharpFunc<object, object>.InvokeFast(f_afterInvoke, instance, returnVal, inputs, FSharpOption<Exception>.None, sw.ElapsedMilliseconds);
                }
            }

            /// <summary>
            /// Forwarding this keeps the dispatcher on the same synchronous or asynchronous path
            /// the wrapped invoker expects.
            /// </summary>
            public bool IsSynchronous
            {
                get { return previousInvoker.IsSynchronous; }
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                try
                {
                    FSharpFunc<object, object[]>.InvokeFast(f_beforeInvoke, instance, inputs);
                }
                catch (Exception)
                {
                }
                // Nothing is timed on the asynchronous path; the before callback runs here and the
                // after callback runs in InvokeEnd.
                return previousInvoker.InvokeBegin(instance, inputs, callback, state);
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                object returnVal = null;
                bool failed = false;
                outputs = null;
                try
                {
                    try
                    {
                        returnVal = previousInvoker.InvokeEnd(instance, out outputs, result);
                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        // Inputs and timing are not carried from InvokeBegin to InvokeEnd, so the
                        // after callback receives an empty input array and 0 ms.
                        FSharpFunc<object, object>.InvokeFast(f_afterInvoke, instance, returnVal, new object[0], FSharpOption<Exception>.Some(ex), 0L);
                        throw;
                    }
                    return returnVal;
                }
                finally
                {
                    if (!failed)
                        FSharpFunc<object, object>.InvokeFast(f_afterInvoke, instance, returnVal, new object[0], FSharpOption<Exception>.None, 0L);
                }
            }
        }

        /// <summary>
        /// Being an F# function object, the factory can be applied directly from F# code to each
        /// operation's existing invoker. Each application wraps that invoker in a new
        /// TracingInvoker that shares the same two callbacks.
        /// </summary>
        [Serializable]
        internal class TracingInvokerFactory : FSharpFunc<IOperationInvoker, IOperationInvoker>
        {
            public BeforeInvokeFunc f_beforeInvoke;
            public AfterInvokeFunc f_afterInvoke;

            internal TracingInvokerFactory(BeforeInvokeFunc f_beforeInvoke, AfterInvokeFunc f_afterInvoke)
            {
                this.f_beforeInvoke = f_beforeInvoke;
                this.f_afterInvoke = f_afterInvoke;
            }

            public override IOperationInvoker Invoke(IOperationInvoker previousInvoker)
            {
                return createTraceInvoker(f_beforeInvoke, f_afterInvoke, previousInvoker);
            }
        }
    }
}
