/*
 * Tests MidiCtrlWrapper's play queue and its GS message builder. Events are queued with output
 * times in ms and the timer is started. Position events coming back through
 * MidiCtrlTickReceiveDelegate are collected in a BlockingCollection, so the test thread can wait
 * for them with a timeout. The tests cover first-in-first-out order, clearing the queue, stopping
 * the timer from inside the callback, and the bytes of a GS system exclusive message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DataGuitarist;
using Xunit;

namespace DataGuitarist.Tests
{
    // No port is opened: MIDI events are taken from the queue and dropped, position events come back.
    public class MidiCtrlWrapperTests
    {
        private static readonly TimeSpan msc_cTimeout = TimeSpan.FromSeconds(10);

        private static CNOTEEVENT Event(MidiPlayState in_eType, int in_iPlayTime, int in_iPlayTick)
        {
            // Position events are built as control events, tied to no string.
            return new CNOTEEVENT { m_bStringNo = CNOTEEVENT.msc_bControlEvent, m_eEventType = in_eType, m_iPlayTime = in_iPlayTime, m_iPlayTick = in_iPlayTick };
        }

        [Fact]
        public void PositionEventsComeBackInQueueOrderWithTheirTicks()
        {
            MidiCtrlWrapper l_cWrap = new MidiCtrlWrapper();
            l_cWrap.Init();
            BlockingCollection<Tuple<MidiPlayState, int>> l_cReceived = new BlockingCollection<Tuple<MidiPlayState, int>>();
            l_cWrap.MidiCtrlTickReceiveDelegate += (a_eState, a_iTick) => l_cReceived.Add(Tuple.Create(a_eState, a_iTick));

            l_cWrap.AddPlayQue(Event(MidiPlayState.eStartPoint, 10, 48));
            // MIDI events in the queue are not reported back, so only the four position events are
            // awaited.
            l_cWrap.AddPlayQue(new CNOTEEVENT { m_eEventType = MidiPlayState.eNoteOn, m_iPlayTime = 12, m_bData1 = 64, m_bData2 = 100 });
            // First in, first out: the later time ahead of an earlier one holds it back.
            l_cWrap.AddPlayQue(Event(MidiPlayState.ePlayPoint, 30, 54));
            // Time 20 sits behind time 30 in the queue, so it comes out only after it, and the
            // ticks return as 54 then 60.
            l_cWrap.AddPlayQue(Event(MidiPlayState.ePlayPoint, 20, 60));
            l_cWrap.AddPlayQue(new CNOTEEVENT { m_eEventType = MidiPlayState.eNoteOff, m_iPlayTime = 35, m_bData1 = 64 });
            l_cWrap.AddPlayQue(Event(MidiPlayState.eEndPoint, 40, 66));
            l_cWrap.TimerControl(true);

            List<Tuple<MidiPlayState, int>> l_cGot = new List<Tuple<MidiPlayState, int>>();
            for (int l_iCount = 0; l_iCount < 4; l_iCount++)
            {
                Tuple<MidiPlayState, int> l_cEvent;
                // TryTake with a timeout fails the test instead of hanging when an event never
                // arrives.
                Assert.True(l_cReceived.TryTake(out l_cEvent, msc_cTimeout));
                l_cGot.Add(l_cEvent);
            }
            l_cWrap.TimerControl(false);

            Assert.Equal(new[]
            {
                Tuple.Create(MidiPlayState.eStartPoint, 48),
                Tuple.Create(MidiPlayState.ePlayPoint, 54),
                Tuple.Create(MidiPlayState.ePlayPoint, 60),
                Tuple.Create(MidiPlayState.eEndPoint, 66),
            }, l_cGot);
        }

        [Fact]
        public void ClearDropsTheQueueAndStopFromTheCallbackHoldsTheRest()
        {
            MidiCtrlWrapper l_cWrap = new MidiCtrlWrapper();
            BlockingCollection<Tuple<int, bool>> l_cReceived = new BlockingCollection<Tuple<int, bool>>();
            // Set on the test thread before the second start; its value in each callback shows
            // which start delivered the event.
            bool l_bRestarted = false;
            // As MainWindow does at the end point: the clock is stopped from inside its own callback.
            l_cWrap.MidiCtrlTickReceiveDelegate += (a_eState, a_iTick) =>
            {
                l_cReceived.Add(Tuple.Create(a_iTick, l_bRestarted));
                if (MidiPlayState.eEndPoint == a_eState)
                {
                    l_cWrap.TimerControl(false);
                }
            };

            l_cWrap.AddPlayQue(Event(MidiPlayState.ePlayPoint, 0, 1));
            // Clearing removes tick 1, so the first event heard is tick 2.
            l_cWrap.ClearPlayQue();
            l_cWrap.AddPlayQue(Event(MidiPlayState.eEndPoint, 0, 2));
            l_cWrap.AddPlayQue(Event(MidiPlayState.ePlayPoint, 0, 3));
            l_cWrap.TimerControl(true);

            Tuple<int, bool> l_cFirst;
            Assert.True(l_cReceived.TryTake(out l_cFirst, msc_cTimeout));
            Assert.Equal(Tuple.Create(2, false), l_cFirst);

            // The event due at once was held by the stop: only a new clock delivers it.
            l_bRestarted = true;
            l_cWrap.TimerControl(true);
            Tuple<int, bool> l_cSecond;
            Assert.True(l_cReceived.TryTake(out l_cSecond, msc_cTimeout));
            l_cWrap.TimerControl(false);
            Assert.Equal(Tuple.Create(3, true), l_cSecond);
        }

        [Fact]
        public void GSParameterMessageAddressesThePartWithRolandChecksum()
        {
            CNOTEEVENT l_cUp = new CNOTEEVENT { m_eEventType = MidiPlayState.eGSSystemExclusive, m_bChannel = 0, m_bData1 = 48, m_bData2 = 76 };
            CNOTEEVENT l_cDown = new CNOTEEVENT { m_eEventType = MidiPlayState.eGSSystemExclusive, m_bChannel = 9, m_bData1 = 48, m_bData2 = 52 };

            // Roland GS frame: F0, maker 41, device 10, model 42, command 12, then address, data,
            // checksum and F7; channel 0 addresses the part as 40 21 30 and channel 9 as 40 20 30.
            // The checksum is 128 minus the sum of address and data mod 128: 0x40 + 0x21 + 0x30 +
            // 0x4C = 221, 221 % 128 = 93, and 128 - 93 = 35 = 0x23; for the second message, 196 %
            // 128 = 68 and 128 - 68 = 60 = 0x3C.
            Assert.Equal(new byte[] { 0xF0, 0x41, 0x10, 0x42, 0x12, 0x40, 0x21, 0x30, 0x4C, 0x23, 0xF7 }, MidiCtrlWrapper.MakeSystemExclusive(l_cUp));
            Assert.Equal(new byte[] { 0xF0, 0x41, 0x10, 0x42, 0x12, 0x40, 0x20, 0x30, 0x34, 0x3C, 0xF7 }, MidiCtrlWrapper.MakeSystemExclusive(l_cDown));
        }
    }
}
