/*
 * Runs each call into the Encore COM library on its own new single-threaded-apartment thread. Each
 * wrapper method starts a thread, creates the Utilities, Query, Setup or Transaction COM object it
 * needs on that thread, makes one call, then releases the object and calls cobthreadtidy before
 * the thread ends. The caller blocks on Join. Any exception from the worker is kept in a captured
 * variable and rethrown on the calling thread. The Run, Query and Transaction methods that return
 * strings pass the reply through CheckExceptions, which reads ThrowExceptions and
 * BONameCalledHolder to decide whether an ErrorDescription element becomes an exception.
 */
using System;
using System.Threading;
using System.Xml;
using System.Runtime.InteropServices;

namespace MelraVio
{
    /// <summary>
    /// Simple wrapper for the Encore.dll COM interface. We use this class to allow Encore.dll
    /// calls to be wrapped in an STA thread. Integration using the Encore.dll interface is supported
    /// for FAT and .NET clients only operating in an STA thread.
    /// </summary>
    public class SYSPROEncoreInstance
    {
        /// <summary>
        /// Clean up any COM objects. This function always gets called after a COM object has been
        /// released.
        /// </summary>
        [DllImport("cblrtsm.dll", CharSet = CharSet.Ansi, ExactSpelling = false,
        CallingConvention = CallingConvention.Cdecl)]
        public static extern void cobthreadtidy();
        /// <summary>
        /// Name of the business object for the call in progress. It is set inside the worker thread
        /// just before the COM call and read by CheckExceptions, which skips checking when the name
        /// is COMGET. Query methods without a business object reset it to empty so that a name from
        /// an earlier call does not carry over.
        /// </summary>
        private string BONameCalledHolder = String.Empty;
        public SYSPROEncoreInstance()
        {
            try
            {
                // Reply checking is off by default, so CheckExceptions returns business object
                // output unchanged until a caller sets ThrowExceptions to true.
                this.ThrowExceptions = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// When true, CheckExceptions raises an exception for a reply holding an ErrorDescription
        /// element, or for a null or empty reply, except when the business object is COMGET. When
        /// false, replies pass through exactly as the library returned them.
        /// </summary>
        public bool ThrowExceptions { get; set; }
        /// <summary>
        /// Checks if a particular user has a logon profile and returns the profiles info.
        /// </summary>
        public string GetLogonProfile(string UserId)
        {
            try
            {
                // These locals are captured by the thread lambda: the worker writes the reply and
                // any exception into them, and the calling thread reads them only after Join has
                // returned.
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                // A new thread per call gives each call its own apartment and its own COM object,
                // so nothing COM-related survives from one call to the next.
                var newThread = new Thread(() =>
                {
                    // Declared outside the try so the finally block can tell whether the COM
                    // object was ever created. If construction throws it stays null, and neither
                    // release nor cobthreadtidy runs.
                    Encore.Utilities _Utilities = null;
                    try
                    {
                        // Created on the worker thread so the object belongs to that thread's STA
                        // rather than to the caller's apartment.
                        _Utilities = new Encore.UtilitiesClass();

                        _Utilities.GetLogonProfile(UserId);
                        ReturnValue = _Utilities.GetLogonProfile(UserId);
                    }
                    catch (Exception ex)
                    {
                        // Caught on the worker because an exception left unhandled on a thread
                        // ends the process instead of reaching the caller. It is stored here and
                        // rethrown after Join.
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Utilities != null)
                        {
                            // Released on the same STA thread that created it, dropping the
                            // runtime callable wrapper's reference count to zero. cobthreadtidy is
                            // called only after that release.
                            Marshal.FinalReleaseComObject(_Utilities);
                            cobthreadtidy();
                        }
                    }
                });
                // The apartment state has to be chosen before Start; calling SetApartmentState on
                // a thread that is already running throws.
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                // Join blocks the caller until the worker has finished and cleaned up, which makes
                // every wrapper synchronous even though the work runs on another thread.
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    // Rethrowing here moves the worker's failure onto the calling thread, where
                    // the outer catch hands it to HandleException.
                    throw ThreadingExceptionHolder;
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                // HandleException always rethrows, so this return never completes normally and
                // callers receive failures as exceptions, not as strings.
                return this.HandleException(ex);
            }
        }

        #region Utilities

        /// <summary>
        /// Logon to SYSPRO Encore and instantiate a session. This method must be called before any other calls to the API may be made.
        /// </summary>
        public string Logon(string Operator, string OperatorPassword, string CompanyId, string CompanyPassword, string LanguageCode, string LogLevel, string EncoreInstance, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                // Argument parsing happens inside the worker, so a bad enum name travels the same
                // captured-exception path as a COM failure.
                var newThread = new Thread(() =>
                {
                    Encore.Utilities _Utilities = null;
                    try
                    {
                        _Utilities = new Encore.UtilitiesClass();

                        // Each enum argument defaults to 0 when its string is null or empty, so
                        // callers may leave language, log level and instance blank.
                        Encore.Language OutLanguage = 0;
                        if (!string.IsNullOrEmpty(LanguageCode))
                        {
                            int TempNumber = 0;
                            // LanguageCode may be numeric text, which is cast straight to the enum
                            // without a range check, or a member name. An unknown name makes
                            // Enum.Parse throw ArgumentException, which is captured and rethrown
                            // to the caller.
                            if (Int32.TryParse(LanguageCode, out TempNumber))
                            {
                                OutLanguage = (Encore.Language)TempNumber;
                            }
                            else
                            {
                                OutLanguage = (Encore.Language)System.Enum.Parse(typeof(Encore.Language), LanguageCode);
                            }
                        }
                        Encore.LogDetail OutLogLevel = 0;
                        if (!string.IsNullOrEmpty(LogLevel))
                        {
                            // Log level is accepted as a member name or as numeric text that
                            // Enum.Parse understands. Name matching is case-sensitive.
                            OutLogLevel = (Encore.LogDetail)System.Enum.Parse(typeof(Encore.LogDetail), LogLevel);
                        }
                        Encore.Instance OutEncoreInstance = 0;
                        if (!string.IsNullOrEmpty(EncoreInstance))
                        {
                            // Callers may pass just the suffix: a value X becomes EncoreInstance_X
                            // before parsing, while a value that already carries the prefix is
                            // used as given.
                            if (!EncoreInstance.StartsWith("EncoreInstance_"))
                            {
                                EncoreInstance = "EncoreInstance_" + EncoreInstance;
                            }
                            OutEncoreInstance = (Encore.Instance)System.Enum.Parse(typeof(Encore.Instance), EncoreInstance);
                        }
                        // A null or empty XmlIn is replaced by a fixed logon document, so the COM
                        // call never receives an empty options string.
                        if (string.IsNullOrEmpty(XmlIn))
                        {
                            XmlIn = "<Logon><DisconnectSQLPostLogon>Y</DisconnectSQLPostLogon></Logon>";
                        }
                        // The reply is returned without CheckExceptions, so ThrowExceptions has no
                        // effect on logon. This returned string is the log on ID that the other
                        // methods take as UserId.
                        ReturnValue = _Utilities.Logon(Operator, OperatorPassword, CompanyId, CompanyPassword, OutLanguage, OutLogLevel, OutEncoreInstance, XmlIn);
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Utilities != null)
                        {
                            Marshal.FinalReleaseComObject(_Utilities);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }

                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Logoff the client from SYSPRO Encore. Due to the fact that SYSPRO Encore uses
        /// pooled connections, there is no need to logoff in order to clean up the SYSPRO Encore
        /// instance. This method should be called once we are done with the log on session. SYSPRO Encore
        /// will then check-in the instance to the pool so that any other client may now use it. 
        /// </summary>
        public string Logoff(string UserId)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Utilities _Utilities = null;
                    try
                    {
                        _Utilities = new Encore.UtilitiesClass();
                        // A null or empty UserId skips the Logoff call and returns an empty
                        // string, though the Utilities object is still created and released.
                        if (!string.IsNullOrEmpty(UserId))
                        {
                            // The library's result is converted with ToString, so the caller
                            // always gets it as text.
                            ReturnValue = _Utilities.Logoff(UserId).ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Utilities != null)
                        {
                            Marshal.FinalReleaseComObject(_Utilities);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }

                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// General purpose method to execute command-line support.
        /// </summary>
        /// <param name="UserId">
        /// Log on ID returned by the Logon method
        /// </param>
        /// <param name="BusinessObject">
        /// Business object to which to direct the command
        /// </param>
        /// <param name="Parameter">
        /// Command
        /// </param>
        /// <returns>
        /// Returns a string of length zero if the command was successful, else "<text>" containing an error
        /// message. See ERWLIB95.TXT for a list of return codes and their descriptions.
        /// </returns>
        public string Run(string UserId, string BusinessObject, string Parameter)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Utilities _Utilities = null;
                    try
                    {
                        _Utilities = new Encore.UtilitiesClass();
                        // Recorded before the call so CheckExceptions can exempt COMGET from
                        // checking.
                        BONameCalledHolder = BusinessObject;
                        // Unlike the other checked methods, Run calls CheckExceptions only for a
                        // non-empty reply. With ThrowExceptions on, an empty reply would otherwise
                        // be rejected as Error on call to business object, even though for Run an
                        // empty reply means success.
                        ReturnValue = _Utilities.Run(UserId, BusinessObject, Parameter);
                        //A string of length zero is the command's success
                        if (ReturnValue != string.Empty) { ReturnValue = this.CheckExceptions(ReturnValue); }
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Utilities != null)
                        {
                            Marshal.FinalReleaseComObject(_Utilities);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }

        }

        #endregion

        #region Query

        /// <summary>
        /// Open the requested session for browse processing in SYSPRO and return the first batch of data.
        /// </summary>
        public string QueryBrowse(string UserId, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Query _Query = null;
                    try
                    {
                        _Query = new Encore.QueryClass();
                        // Browse takes no business object name, so the holder is cleared.
                        // Otherwise a COMGET name left by an earlier Run or QueryQuery call would
                        // make CheckExceptions skip checking this reply.
                        BONameCalledHolder = String.Empty;
                        // CheckExceptions runs on the worker thread; any exception it raises is
                        // caught just below and rethrown on the caller's thread after Join.
                        ReturnValue = this.CheckExceptions(_Query.Browse(UserId, XmlIn));
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Query != null)
                        {
                            Marshal.FinalReleaseComObject(_Query);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }

                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Fetch the requested data from SYSPRO.
        /// </summary>
        public string QueryFetch(string UserId, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Query _Query = null;
                    try
                    {
                        _Query = new Encore.QueryClass();
                        // Cleared for the same reason as in QueryBrowse: Fetch carries no business
                        // object name.
                        BONameCalledHolder = String.Empty;
                        ReturnValue = this.CheckExceptions(_Query.Fetch(UserId, XmlIn));
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Query != null)
                        {
                            Marshal.FinalReleaseComObject(_Query);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }

                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Open the requested session for browse processing in SYSPRO and returns the first batch of data.
        /// </summary>
        public string QueryQuery(string UserId, string BusinessObject, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Query _Query = null;
                    try
                    {
                        _Query = new Encore.QueryClass();
                        // When BusinessObject is COMGET, compared after upper-casing, the reply
                        // skips checking and comes back unchanged even with ThrowExceptions true.
                        BONameCalledHolder = BusinessObject;
                        ReturnValue = this.CheckExceptions(_Query.Query(UserId, BusinessObject, XmlIn));
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Query != null)
                        {
                            Marshal.FinalReleaseComObject(_Query);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }

                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Return the previous key for the requested query in SYSPRO.
        /// </summary>
        public string PreviousKey(string UserId, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Query _Query = null;
                    try
                    {
                        _Query = new Encore.QueryClass();
                        // Cleared as in QueryBrowse, since this call carries no business object
                        // name.
                        BONameCalledHolder = String.Empty;
                        ReturnValue = this.CheckExceptions(_Query.PreviousKey(UserId, XmlIn));
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Query != null)
                        {
                            Marshal.FinalReleaseComObject(_Query);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }

                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Return the next key for the requested query in SYSPRO.
        /// </summary>
        public string NextKey(string UserId, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Query _Query = null;
                    try
                    {
                        _Query = new Encore.QueryClass();
                        // Cleared as in QueryBrowse, since this call carries no business object
                        // name.
                        BONameCalledHolder = String.Empty;
                        ReturnValue = this.CheckExceptions(_Query.NextKey(UserId, XmlIn));
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Query != null)
                        {
                            Marshal.FinalReleaseComObject(_Query);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }

                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Byte-array variant of QueryQuery. It skips CheckExceptions and leaves BONameCalledHolder
        /// unchanged, and its outer catch rethrows directly instead of calling HandleException;
        /// failures still reach the caller as exceptions.
        /// </summary>
        public byte[] QueryQueryW(string UserId, string BusinessObject, string XmlIn)
        {
            try
            {
                // Stays null if the worker fails, but the rethrow after Join means null is
                // returned only when QueryW itself yields null.
                byte[] ReturnValue = null;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Query _Query = null;
                    try
                    {
                        _Query = new Encore.QueryClass();
                        // The COM result is cast to byte[]; a reply of any other type throws
                        // InvalidCastException, which is captured like a COM failure.
                        ReturnValue = (byte[])_Query.QueryW(UserId, BusinessObject, XmlIn);
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Query != null)
                        {
                            Marshal.FinalReleaseComObject(_Query);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Setup

        /// <summary>
        /// Setup replies are returned directly. None of the Setup methods passes its reply through
        /// CheckExceptions, so an ErrorDescription in the reply is not raised even when
        /// ThrowExceptions is true.
        /// </summary>
        public string SetupAdd(string UserId, string BusinessObject, string XmlParameters, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Setup _Setup = null;
                    try
                    {
                        _Setup = new Encore.SetupClass();
                        ReturnValue = _Setup.Add(UserId, BusinessObject, XmlParameters, XmlIn);
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Setup != null)
                        {
                            Marshal.FinalReleaseComObject(_Setup);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }

                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Same as SetupAdd, but passes XmlIn as bytes through Add_Byte; the reply is still a
        /// string and is still returned unchecked.
        /// </summary>
        public string SetupAddW(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Setup _Setup = null;
                    try
                    {
                        _Setup = new Encore.SetupClass();
                        ReturnValue = _Setup.Add_Byte(UserId, BusinessObject, XmlParameters, XmlIn);
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Setup != null)
                        {
                            Marshal.FinalReleaseComObject(_Setup);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Mirrors SetupAdd with the library's Delete call; the reply is returned unchecked.
        /// </summary>
        public string SetupDelete(string UserId, string BusinessObject, string XmlParameters, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Setup _Setup = null;
                    try
                    {
                        _Setup = new Encore.SetupClass();
                        ReturnValue = _Setup.Delete(UserId, BusinessObject, XmlParameters, XmlIn);
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Setup != null)
                        {
                            Marshal.FinalReleaseComObject(_Setup);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Mirrors SetupAdd with Update; for byte-array input use SetupUpdateW.
        /// </summary>
        public string SetupUpdate(string UserId, string BusinessObject, string XmlParameters, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Setup _Setup = null;
                    try
                    {
                        _Setup = new Encore.SetupClass();
                        ReturnValue = _Setup.Update(UserId, BusinessObject, XmlParameters, XmlIn);
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Setup != null)
                        {
                            Marshal.FinalReleaseComObject(_Setup);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Byte-array counterpart of SetupUpdate, calling Update_Byte; like the other Setup methods
        /// it returns the reply unchecked.
        /// </summary>
        public string SetupUpdateW(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Setup _Setup = null;
                    try
                    {
                        _Setup = new Encore.SetupClass();
                        ReturnValue = _Setup.Update_Byte(UserId, BusinessObject, XmlParameters, XmlIn);
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Setup != null)
                        {
                            Marshal.FinalReleaseComObject(_Setup);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        #endregion

        #region Transaction

        public string TransactionBuild(string UserId, string BusinessObject, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Transaction _Transaction = null;
                    try
                    {
                        _Transaction = new Encore.TransactionClass();
                        // Recorded so CheckExceptions can exempt COMGET. For any other name, a
                        // reply containing an ErrorDescription element raises an exception when
                        // ThrowExceptions is true.
                        BONameCalledHolder = BusinessObject;
                        // Example with ThrowExceptions true: a reply of <Root><ErrorDescription>
                        // Stock code invalid </ErrorDescription></Root> ends in an exception with
                        // the message Stock code invalid, and an empty reply raises Error on call
                        // to business object.
                        ReturnValue = this.CheckExceptions(_Transaction.Build(UserId, BusinessObject, XmlIn));
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Transaction != null)
                        {
                            Marshal.FinalReleaseComObject(_Transaction);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        public string TransactionPost(string UserId, string BusinessObject, string XmlParameters, string XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Transaction _Transaction = null;
                    try
                    {
                        _Transaction = new Encore.TransactionClass();
                        BONameCalledHolder = BusinessObject;
                        // Post takes XmlParameters in addition to the input document; the reply is
                        // checked the same way as in TransactionBuild.
                        ReturnValue = this.CheckExceptions(_Transaction.Post(UserId, BusinessObject, XmlParameters, XmlIn));
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Transaction != null)
                        {
                            Marshal.FinalReleaseComObject(_Transaction);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }

                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        /// <summary>
        /// Like QueryQueryW, this byte-array variant bypasses CheckExceptions and
        /// BONameCalledHolder and rethrows failures directly from its outer catch.
        /// </summary>
        public byte[] TransactionPostW(string UserId, string BusinessObject, string XmlParameters, string XmlIn)
        {
            try
            {
                byte[] ReturnValue = null;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Transaction _Transaction = null;
                    try
                    {
                        _Transaction = new Encore.TransactionClass();
                        // Cast to byte[] as in QueryQueryW; any other return type fails with
                        // InvalidCastException.
                        ReturnValue = (byte[])_Transaction.PostW(UserId, BusinessObject, XmlParameters, XmlIn);
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Transaction != null)
                        {
                            Marshal.FinalReleaseComObject(_Transaction);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Takes the input as bytes through Post_Byte but returns a string, so unlike
        /// TransactionPostW its reply goes through CheckExceptions.
        /// </summary>
        public string TransactionPostW_Byte(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn)
        {
            try
            {
                string ReturnValue = string.Empty;
                Exception ThreadingExceptionHolder = null;
                var newThread = new Thread(() =>
                {
                    Encore.Transaction _Transaction = null;
                    try
                    {
                        _Transaction = new Encore.TransactionClass();
                        BONameCalledHolder = BusinessObject;
                        ReturnValue = this.CheckExceptions(_Transaction.Post_Byte(UserId, BusinessObject, XmlParameters, XmlIn));
                    }
                    catch (Exception ex)
                    {
                        ThreadingExceptionHolder = ex;
                    }
                    finally
                    {
                        if (_Transaction != null)
                        {
                            Marshal.FinalReleaseComObject(_Transaction);
                            cobthreadtidy();
                        }
                    }
                });
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
                newThread.Join();
                if (ThreadingExceptionHolder != null)
                {
                    throw ThreadingExceptionHolder;
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                return this.HandleException(ex);
            }
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Throws exin again on every path and never returns a value. The string return type only
        /// lets catch blocks write return HandleException(ex). A null exin makes the throw raise
        /// NullReferenceException instead.
        /// </summary>
        public string HandleException(Exception exin)
        {
            try
            {
                throw exin;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This function has the sole duty of parsing the outgoing XML to see the results and didnt overide the functionality
        /// </summary>
        private string CheckExceptions(string XmlFromBusinessObject)
        {
            try
            {

                // With checking off, even a null or empty reply is returned as is.
                if (!this.ThrowExceptions)
                {
                    return XmlFromBusinessObject;
                }

                // COMGET replies are exempt. The name is upper-cased before comparison, so comget
                // and ComGet match too.
                if (!string.IsNullOrEmpty(BONameCalledHolder) && BONameCalledHolder.ToUpper() == "COMGET")
                {
                    return XmlFromBusinessObject;
                }

                if (!string.IsNullOrEmpty(XmlFromBusinessObject))
                {
                    // A substring test comes first so that only replies that might hold an error
                    // are parsed as XML. A reply with the text but no such element, for example in
                    // an attribute value, falls through and is returned unchanged.
                    if (XmlFromBusinessObject.Contains("ErrorDescription"))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        // With no resolver set, loading the reply does not fetch external DTDs or
                        // entities.
                        xmlDoc.XmlResolver = null;
                        // A reply that contains the text but is not well-formed XML makes LoadXml
                        // throw XmlException, which reaches the caller the same way as the error
                        // exception.
                        xmlDoc.LoadXml(XmlFromBusinessObject);
                        if (xmlDoc.SelectSingleNode("//ErrorDescription") != null)
                        {
                            // Only the first ErrorDescription element in document order is used,
                            // and whitespace is trimmed from its text to form the message.
                            throw new Exception(xmlDoc.SelectSingleNode("//ErrorDescription").InnerText.Trim());
                        }

                    }
                    return XmlFromBusinessObject;
                }
                // Reached only for a null or empty reply while checking is on and the business
                // object is not COMGET.
                throw new Exception("Error on call to business object");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
