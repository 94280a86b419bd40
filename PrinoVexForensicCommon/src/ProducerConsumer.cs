/*
 * Runs a bounded producer/consumer pipeline in which items added by producers are handed to a
 * fixed number of concurrent tasks that each run the supplied function. Call the methods in this
 * order: StartConsumer, then AddItem for each item, then AddingCompleted, then WaitToFinish. A
 * background dispatcher task fills free task slots from a BlockingCollection and exits once adding
 * is complete and the collection is drained. A ManualResetEvent, reset while work is outstanding
 * and set after all tasks finish, lets WaitToFinish block until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Concurrent;

namespace PrinoVex.Forensic.Common
{
    public class ProducerConsumer<T>
    {
        public delegate void ConsumerFunction(T Item);

        private static readonly log4net.ILog Logger = Helper.GetLogger("ProducerConsumer", "ProducerConsumerLogger", null);
        private readonly string Name;
        private readonly BlockingCollection<T> ProducerItemCollection;

        private readonly int Consumers;
        private readonly Task[] ConsumerTasks;

        private readonly ManualResetEvent WaitToFinishManualReset;
        private readonly ConsumerFunction ConsumerFunctionToInvoke;
        public readonly ConcurrentQueue<Error> ErrorQueue;
        public void WriteLog(Exception ExceptionObj, LogInformation logInformation, bool IsError = true)
        {
            if (IsError)
                logInformation.WriteErrorLog(ExceptionObj, Logger);
            else
                logInformation.WriteInfoLog(Logger);
        }
        public ProducerConsumer(string Name, int Consumers, ConsumerFunction ConsumerFunctionToInvoke)
        {
            this.Name = Name;

            if (Consumers < 1)
                throw new Exception("Consumers should be > 0");

            if (ConsumerFunctionToInvoke == null)
                throw new Exception("Consumers cannot be null");

            this.Consumers = Consumers;
            ConsumerTasks = new Task[Consumers];
            this.ConsumerFunctionToInvoke = ConsumerFunctionToInvoke;
            ErrorQueue = new ConcurrentQueue<Error>();
            // The capacity equals the number of consumers, so AddItem blocks once that many items
            // are waiting to be taken.
            ProducerItemCollection = new BlockingCollection<T>(Consumers);
            // Created signalled, so WaitToFinish returns at once if StartConsumer has not been
            // called.
            WaitToFinishManualReset = new ManualResetEvent(true);
        }

        public void StartConsumer()
        {
            for (int i = 0; i < Consumers; i++)
            {
                // Seeds each slot with an empty task, which completes almost immediately, so the
                // dispatcher sees every slot as free on its first pass.
                ConsumerTasks[i] = new Task(() => { });
                ConsumerTasks[i].Start();
            }

            // Resets the wait signal without queueing an item.
            WaitToFinishManualReset.Reset();

            ProcessConsumer();

            WriteLog(null, new LogInformation { FunctionName = Name + " -> ProducerConsumer-> StartConsumer", Message = Consumers + " Consumer Started" }, false);
        }

        /// <summary>
        /// Each pass takes an item for every completed slot and starts a task for it. WaitAny then
        /// blocks until some slot finishes. Take blocks while the collection is empty and not yet
        /// completed.
        /// </summary>
        private void ProcessConsumer()
        {
            Task TaskToRun = new Task(() =>
            {
                try
                {
                    while (true)
                    {
                        try
                        {
                            for (int i = 0; i < Consumers; i++)
                            {
                                if (ProducerItemCollection.IsCompleted)
                                    break;

                                Task ConsumerTask = ConsumerTasks[i];
                                if (ConsumerTask.IsCompleted)
                                {
                                    // Declared inside the loop, so each started task captures its
                                    // own item rather than a shared variable.
                                    T TaskToProcess = default(T);

                                    try
                                    {
                                        TaskToProcess = ProducerItemCollection.Take();
                                    }
                                    catch (Exception Ex)
                                    {
                                        WriteLog(Ex, new LogInformation { FunctionName = Name + " -> ProcessConsumer -> Error taking Item, Collection Completed : " + ProducerItemCollection.IsCompleted.ToString() + ", Count : " + ProducerItemCollection.Count.ToString(), Message = "Error Processing Queue" }, true);

                                        // Take throws once adding is complete and the collection
                                        // is empty. The item then stays at its default and is
                                        // skipped below.
                                        if (ProducerItemCollection.IsCompleted)
                                            continue;
                                    }

                                    // Null items are not processed and leave the slot holding its
                                    // finished task.
                                    if (TaskToProcess != null)
                                    {
                                        ConsumerTask = new Task(() => {
                                            try
                                            {
                                                // Exceptions from the consumer function are logged
                                                // here, so one failing item does not stop the other
                                                // slots.
                                                ConsumerFunctionToInvoke(TaskToProcess);
                                            }
                                            catch (Exception Ex)
                                            {
                                                WriteLog(Ex, new LogInformation { FunctionName = Name + " -> ProcessConsumer -> Error Processing Item, Collection Completed : " + ProducerItemCollection.IsCompleted.ToString() + ", Count : " + ProducerItemCollection.Count.ToString(), Message = "Error Processing Queue" }, true);
                                            }
                                        });
                                        ConsumerTasks[i] = ConsumerTask;
                                        ConsumerTask.Start();
                                    }
                                }
                            }

                            Task.WaitAny(ConsumerTasks);
                        }
                        catch (Exception Ex)
                        {
                            WriteLog(Ex, new LogInformation { FunctionName = Name + " -> ProcessConsumer -> Error Processing collection , Collection Completed : " + ProducerItemCollection.IsCompleted.ToString() + ", Count : " + ProducerItemCollection.Count.ToString(), Message = "Error Processing Queue" }, true);
                        }

                        if (ProducerItemCollection.IsCompleted)
                        {
                            // Waits for items still in progress before signalling, so WaitToFinish
                            // does not return early.
                            Task.WaitAll(ConsumerTasks);
                            WaitToFinishManualReset.Set();
                            break;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    WriteLog(Ex, new LogInformation { FunctionName = Name + " -> ProcessConsumer", Message = "Error Processing Queue" }, true);
                }
            });
            TaskToRun.Start();
        }
  
        public void AddItem(T Item)
        {
            // Resetting here makes WaitToFinish block while this newly added item is pending.
            WaitToFinishManualReset.Reset();
            ProducerItemCollection.Add(Item);
        }

        public void AddingCompleted()
        {
            // Once the remaining items are taken, IsCompleted becomes true and the dispatcher
            // finishes.
            ProducerItemCollection.CompleteAdding();
        }

        public void WaitToFinish()
        {
            WaitToFinishManualReset.WaitOne();
        }
    }
}
