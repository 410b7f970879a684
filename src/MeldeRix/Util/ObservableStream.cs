/*
 * Wraps another stream and passes every operation through to it, raising PositionChanged after
 * each Read, Write, Seek and Position assignment with the positions from before and after the
 * call. Only a seekable inner stream produces events. With a non-seekable one the calls still pass
 * through, the recorded old position is 0 and no event fires. Disposing the wrapper disposes the
 * inner stream.
 */
using System;
using System.IO;

namespace MeldeRix.Util {

    public class StreamPositionEventArgs : EventArgs {

        public long NewPosition {
            get;
            private set;
        }
        public long OldPosition {
            get;
            private set;
        }

        public StreamPositionEventArgs(long newPos, long oldPos) {
            NewPosition = newPos;
            OldPosition = oldPos;
        }
    }

    public class ObservableStream : Stream {

        private readonly Stream baseStream;
        private bool isDisposed;
        private event EventHandler<StreamPositionEventArgs> positionChanged;

        public ObservableStream(Stream stream) {
            baseStream = stream;
        }

        public event EventHandler<StreamPositionEventArgs> PositionChanged {
            add {
                // Combine against the value last read, then swap the result in only if the field
                // still holds that value. If another thread changed it meanwhile, CompareExchange
                // returns the newer delegate, which becomes the next attempt's base, so a
                // concurrent subscription is not lost.
                var handler = positionChanged;
                EventHandler<StreamPositionEventArgs> assumed;
                do {
                    assumed = handler;
                    var newHandler = (EventHandler<StreamPositionEventArgs>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref positionChanged, newHandler, assumed);
                } while(handler != assumed);
            }
            // Same retry loop as add, using Delegate.Remove. Removing a handler that is not
            // subscribed leaves the delegate unchanged.
            remove {
                var handler = positionChanged;
                EventHandler<StreamPositionEventArgs> assumed;
                do {
                    assumed = handler;
                    var newHandler = (EventHandler<StreamPositionEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref positionChanged, newHandler, assumed);
                } while(handler != assumed);
            }
        }

        public override long Position {
            get {
                if(!CanSeek)
                    throw new NotSupportedException();
                return baseStream.Position;
            }
            set {
                if(!CanSeek)
                    throw new NotSupportedException();
                var oldPos = Position;
                baseStream.Position = value;
                OnPositionChanged(oldPos);
            }
        }

        public override int Read(byte[] buffer, int offset, int count) {
            // The old position is taken before delegating, and OnPositionChanged reads the new one
            // afterwards. For example, a 4-byte read at position 10 reports old 10 and new 14. A
            // read that returns 0 bytes still raises the event, with equal positions.
            var oldPos = CanSeek ? Position : 0;
            var readBytes = baseStream.Read(buffer, offset, count);
            OnPositionChanged(oldPos);
            return readBytes;
        }

        public override long Seek(long offset, SeekOrigin origin) {
            var oldPos = CanSeek ? Position : 0;
            var newPos = baseStream.Seek(offset, origin);
            OnPositionChanged(oldPos);
            return newPos;
        }

        public override void Write(byte[] buffer, int offset, int count) {
            var oldPos = CanSeek ? Position : 0;
            baseStream.Write(buffer, offset, count);
            OnPositionChanged(oldPos);
        }

        public override bool CanRead {
            get {
                return baseStream.CanRead;
            }
        }

        public override bool CanSeek {
            get {
                return baseStream.CanSeek;
            }
        }

        public override bool CanWrite {
            get {
                return baseStream.CanWrite;
            }
        }

        public override void Flush() {
            baseStream.Flush();
        }

        public override long Length {
            get {
                if(!CanSeek)
                    throw new NotSupportedException();
                return baseStream.Length;
            }
        }

        public override void SetLength(long value) {
            if(!CanSeek)
                throw new NotSupportedException();
            baseStream.SetLength(value);
        }

        /// <summary>
        /// NewPosition is read from the inner stream at raise time, so it reflects the finished
        /// operation. Handlers run synchronously, before Read, Write or Seek returns.
        /// </summary>
        private void OnPositionChanged(long oldPos) {
            if(CanSeek && positionChanged != null)
                positionChanged(this, new StreamPositionEventArgs(Position, oldPos));
        }

        /// <summary>
        /// isDisposed turns repeat calls into no-ops. The inner stream is disposed only on the
        /// disposing path.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(isDisposed)
                return;
            if(disposing)
                baseStream.Dispose();
            isDisposed = true;
            base.Dispose(disposing);
        }
    }

}
