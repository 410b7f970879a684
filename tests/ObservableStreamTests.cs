/*
 * Checks that ObservableStream raises PositionChanged with the old and new position after reads,
 * writes, seeks and direct assignment. It also checks that wrapping a stream that cannot seek
 * raises no events, and that Position and Length then throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using MeldeRix.Util;
using Xunit;

namespace SFX.Tests {

    public class ObservableStreamTests {

        [Fact]
        public void RaisesOldAndNewPositionAfterEachMove() {
            var events = new List<Tuple<long, long>>();
            var stream = new ObservableStream(new MemoryStream(new byte[10]));
            stream.PositionChanged += (sender, e) => events.Add(Tuple.Create(e.OldPosition, e.NewPosition));

            stream.Read(new byte[4], 0, 4);
            stream.Write(new byte[2], 0, 2);
            stream.Seek(-1, SeekOrigin.End);
            stream.Position = 3;

            // Traced over the 10-byte buffer: reading 4 from 0 gives 0→4, writing 2 gives 4→6,
            // seeking -1 from the end gives 6→9, and assigning 3 gives 9→3.
            Assert.Equal(new[] { Tuple.Create(0L, 4L), Tuple.Create(4L, 6L), Tuple.Create(6L, 9L), Tuple.Create(9L, 3L) }, events);
        }

        [Fact]
        public void NonSeekableStreamRaisesNothingAndHasNoPosition() {
            var raised = false;
            // A compressing DeflateStream cannot seek, so it has no position to report.
            var stream = new ObservableStream(new DeflateStream(new MemoryStream(), CompressionMode.Compress));
            stream.PositionChanged += (sender, e) => raised = true;

            stream.Write(new byte[4], 0, 4);

            Assert.False(raised);
            Assert.Throws<NotSupportedException>(() => stream.Position);
            Assert.Throws<NotSupportedException>(() => stream.Length);
        }
    }
}
