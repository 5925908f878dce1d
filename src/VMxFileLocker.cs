/*
 * Holds a file open for reading so that other openers are blocked, optionally still letting them
 * read. Lock checks that the path exists through SUFileHelper, opens a FileStream whose share mode
 * carries the lock, and records success in _isLocked. Unlock or Dispose closes that stream to
 * release the lock. Open failures of the caught kinds are logged through VMxBTracer and returned
 * as false rather than thrown.
 */
using System;
using System.IO;
using BTrace = Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxFileLocker : IDisposable
    {
        #region members

        #region private

        /// <summary>
        /// Path from the last Lock call; it is stored before the existence check, so it can name a
        /// file that was never locked.
        /// </summary>
        private string _fileToLockPath;
        /// <summary>
        /// Open stream whose share mode enforces the lock; null when nothing is held.
        /// </summary>
        private FileStream _fileStream;
        /// <summary>
        /// Set by a successful Lock and cleared by Unlock.
        /// </summary>
        private bool _isLocked;

        #endregion

        #endregion

        #region constructors

        public VMxFileLocker()
        {
            _isLocked = false;
        }

        /// <summary>
        /// The finalizer passes false, so it touches no managed fields; only Dispose() closes the
        /// stream deterministically.
        /// </summary>
        ~VMxFileLocker()
        {
            Dispose(false);
        }

        #endregion

        #region methods

        #region public

        public bool Lock( string fileToLockPath, bool allowExternalReading )
        {
            // Compared before the path is taken over, so only the file already locked counts as
            // locked.
            if( _isLocked && _fileToLockPath == fileToLockPath )
            {
                // A repeat lock of the same path returns true without opening a second stream.
                VMxBTracer.Text( BTrace.SLBTraceLevelProvider.Err(), "File {0} already locked!", fileToLockPath );
                return true;
            }
            _fileToLockPath = fileToLockPath;
            if( !new SUFileHelper( _fileToLockPath, false ).Exists() )
            {
                VMxBTracer.Text( BTrace.SLBTraceLevelProvider.Err(), "File {0} dosen't exist!", _fileToLockPath );
                return false;
            }
            try
            {
                // FileShare.Read lets other openers read but refuses writers, while FileShare.None
                // refuses every other open; FileAccess.Read means this holder cannot write either.
                _fileStream = new FileStream( _fileToLockPath,  FileMode.Open, FileAccess.Read, allowExternalReading ? FileShare.Read : FileShare.None );
            }
            catch ( ArgumentNullException argEx )
            {
                VMxBTracer.Text ( BTrace.SLBTraceLevelProvider.Err(), "ArgumentException: {0}", argEx.Message );
                return false;
            }
            catch ( ArgumentException argEx )
            {
                VMxBTracer.Text ( BTrace.SLBTraceLevelProvider.Err(), "ArgumentException: {0}", argEx.Message );
                return false;
            }
            catch ( NotSupportedException notSupEx )
            {
                VMxBTracer.Text ( BTrace.SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", notSupEx.Message );
                return false;
            }
            catch ( FileNotFoundException fnfEx )
            {
                // Caught ahead of IOException, its base class, since C# rejects a derived catch
                // placed after its base; the file can still vanish between the Exists check and
                // the open.
                VMxBTracer.Text ( BTrace.SLBTraceLevelProvider.Err(), "FileNotFoundException: {0}", fnfEx.Message );
                return false;
            }
            catch ( IOException ioEx )
            {
                VMxBTracer.Text ( BTrace.SLBTraceLevelProvider.Err(), "IOException: {0}", ioEx.Message );
                return false;
            }
            catch ( System.Security.SecurityException secEx )
            {
                VMxBTracer.Text ( BTrace.SLBTraceLevelProvider.Err(), "SecurityException: {0}", secEx.Message );
                return false;
            }
            catch ( UnauthorizedAccessException uaEx )
            {
                VMxBTracer.Text ( BTrace.SLBTraceLevelProvider.Err(), "UnauthorizedAccessException: {0}", uaEx.Message );
                return false;
            }
            // Reached only when the stream opened, so any failure leaves _isLocked unchanged.
            _isLocked = true;
            return true;
        }

        public bool Unlock()
        {
            if( !_isLocked )
            {
                VMxBTracer.Trace( BTrace.SLBTraceLevelProvider.Wrn(), "Nothing locked!" );
                return false;
            }
            if( _fileStream == null )
            {
                VMxBTracer.Trace( BTrace.SLBTraceLevelProvider.Err(), "No filestream!" );
                return false;
            }
            // Closing the stream's handle is what lifts the share restriction for other openers.
            _fileStream.Dispose();
            _fileStream = null;
            _isLocked = false;
            return true;
        }

        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose( true );
            // Resources are already released here, so the finalizer is skipped.
            GC.SuppressFinalize( this );
        }

        protected virtual void Dispose( bool disposing )
        {
            if( disposing )
            {
                // The null check lets Dispose run after Unlock, or more than once, without error.
                if( _fileStream != null )
                {
                    _fileStream.Dispose();
                    _fileStream = null;
                }
            }
        }

        #endregion

        #endregion
    }
}
