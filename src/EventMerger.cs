/*
 * Turns a flat list of raw In/Out log records into per-line events, and then into polyphase
 * events. MergeToPerLine pairs each Out record with the pending In record of the same line and
 * type, producing one event that spans both times. MergeToPolyphase runs that step first. It then
 * groups dip, swell and interrupt events of one type whose time spans all overlap each other into
 * a single event, whose Lines bitmask ORs the members' masks. Both public methods return new lists
 * sorted by Time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Event = PQA_PC.LogEvent;
using EventType = PQA_PC.LogEventType;
using EventMode = PQA_PC.LogEventInOut;

namespace PQA_PC
{
    public static class EventMerger
    {
        /// <summary>
        /// Converte linha para máscara de bits.
        /// </summary>
        private static int LineToMask(string line)
        {
            // A null line falls through to the default case and gives 0. L and U names share a
            // bit, so "u2" and "L2" both give 2.
            switch (line?.ToUpper())
            {
                case "L1": case "U1": return 1;
                case "L2": case "U2": return 2;
                case "L3": case "U3": return 4;
                case "I1": return 8;
                case "I2": return 16;
                case "I3": return 32;
                default: return 0;
            }
        }

        /// <summary>
        /// Converte máscara de bits para string de linha.
        /// </summary>
        private static string MaskToLine(int mask)
        {
            var lines = new List<string>();
            // Each set bit adds its name in fixed order, so mask 9 gives "L1,I1".
            if ((mask & 1) != 0) lines.Add("L1");
            if ((mask & 2) != 0) lines.Add("L2");
            if ((mask & 4) != 0) lines.Add("L3");
            if ((mask & 8) != 0) lines.Add("I1");
            if ((mask & 16) != 0) lines.Add("I2");
            if ((mask & 32) != 0) lines.Add("I3");

            if (lines.Count == 0) return "";
            // Whenever all three L bits are set, the result is ALL, so masks 7 and 15 both give
            // "ALL".
            if (lines.Count >= 3 && (mask & 7) == 7) return "ALL"; // L1+L2+L3
            return string.Join(",", lines);
        }

        /// <summary>
        /// Combina eventos IN/OUT em eventos per-line.
        /// </summary>
        public static List<Event> MergeToPerLine(List<Event> rawEvents)
        {
            if (rawEvents == null || rawEvents.Count == 0)
                return new List<Event>();

            var result = new List<Event>();
            // Holds at most one open In per (line, type) pair.
            var pending = new Dictionary<(string line, EventType type), Event>();

            // Time order is what lets each Out find the In that started before it.
            foreach (var evt in rawEvents.OrderBy(e => e.Time))
            {
                var key = (evt.Line, evt.Type);

                if (evt.InOut == EventMode.In)
                {
                    // A later In with the same key overwrites an earlier unmatched one. In records
                    // still pending when the loop ends are not returned.
                    pending[key] = evt;
                }
                else
                {
                    // Example: an In at time 10 and an Out at time 15 merge into one event with
                    // InTime 10, OutTime 15 and Period 5. It takes the Out record's Index and
                    // Worst and the In record's Value.
                    if (pending.TryGetValue(key, out var inEvent))
                    {
                        // Combinar IN + OUT
                        var merged = new Event
                        {
                            Index = evt.Index,
                            Time = inEvent.Time,
                            InTime = inEvent.Time,
                            OutTime = evt.Time,
                            Type = evt.Type,
                            InOut = EventMode.Out,
                            Line = evt.Line,
                            Lines = LineToMask(evt.Line),
                            Period = evt.Time - inEvent.Time,
                            Value = inEvent.Value,
                            Worst = evt.Worst,
                            Wave = evt.Wave || inEvent.Wave,
                            Rms = evt.Rms || inEvent.Rms,
                            IsPolyphase = false
                        };
                        result.Add(merged);
                        // Removing the key means a second Out on this line and type is emitted on
                        // its own, not merged again.
                        pending.Remove(key);
                    }
                    else
                    {
                        // OUT sem IN
                        var single = new Event
                        {
                            Index = evt.Index,
                            Time = evt.Time,
                            InTime = evt.InTime,
                            OutTime = evt.OutTime,
                            Type = evt.Type,
                            InOut = evt.InOut,
                            Line = evt.Line,
                            Lines = LineToMask(evt.Line),
                            Period = evt.Period,
                            Value = evt.Value,
                            Worst = evt.Worst,
                            Wave = evt.Wave,
                            Rms = evt.Rms,
                            IsPolyphase = false
                        };
                        // An Out with no matching In keeps its own InTime, OutTime and Period,
                        // which the overlap test later relies on.
                        result.Add(single);
                    }
                }
            }

            // Merged events are added in Out order but timed by their In, so they are sorted
            // again.
            return result.OrderBy(e => e.Time).ToList();
        }

        /// <summary>
        /// Detecta se dois eventos se sobrepõem temporalmente.
        /// </summary>
        internal static bool Overlaps(Event a, Event b)
        {
            // Both ends are inclusive, so the spans [0,5] and [5,8] count as overlapping.
            return a.InTime <= b.OutTime && a.OutTime >= b.InTime;
        }

        /// <summary>
        /// Combina eventos per-line em eventos polifásicos.
        /// </summary>
        public static List<Event> MergeToPolyphase(List<Event> rawEvents)
        {
            bool canMerge(EventType type)
            {
                // Only these three types can join a cluster. Any other type passes through
                // unchanged.
                return type == EventType.Dip || type == EventType.Swell || type == EventType.Interrupt;
            }
            if (rawEvents == null || rawEvents.Count == 0)
                return new List<Event>();

            // Primeiro combinar IN/OUT para cada linha separadamente
            var perLineEvents = MergeToPerLine(rawEvents);
            if (perLineEvents.Count == 0)
                return new List<Event>();

            var result = new List<Event>();
            // Tracks used events by Index, so two per-line events that share an Index are treated
            // as one, and the second is skipped.
            var processed = new HashSet<int>();

            foreach (var evt in perLineEvents)
            {
                if (processed.Contains(evt.Index))
                    continue;

                // Se não pode fazer merge, adiciona como está
                if (!canMerge(evt.Type))
                {
                    result.Add(evt);
                    processed.Add(evt.Index);
                    continue;
                }

                // Buscar eventos compatíveis: mesmo tipo e todos se sobrepõem
                var cluster = new List<Event> { evt };
                processed.Add(evt.Index);

                // Greedy scan in time order. A candidate joins only if it overlaps every member
                // already in the cluster, so earlier members decide which later ones fit.
                foreach (var other in perLineEvents)
                {
                    if (processed.Contains(other.Index))
                        continue;

                    if (other.Type != evt.Type)
                        continue;

                    // Verificar se overlaps com o evento principal
                    if (!Overlaps(evt, other))
                        continue;

                    // Verificar se overlaps com TODOS os eventos do cluster
                    bool overlapsAll = cluster.All(existing => Overlaps(existing, other));

                    if (overlapsAll)
                    {
                        cluster.Add(other);
                        processed.Add(other.Index);
                    }
                }

                // A lone event is kept as it came from MergeToPerLine, with IsPolyphase false.
                if (cluster.Count == 1)
                {
                    // Sem merge possível, adiciona original
                    result.Add(evt);
                    continue;
                }

                // Merge do cluster
                var type = evt.Type;
                // ORs the members' line bits. For example, L1 (1) and L3 (4) give 5.
                int combinedLines = cluster.Aggregate(0, (acc, e) => acc | e.Lines);

                // Ajustar tipo: Interrupt se 3 fases, Dip se 1 ou 2
                if (type == EventType.Interrupt)
                {
                    int bitCount = 0;
                    if ((combinedLines & 1) != 0) bitCount++;
                    if ((combinedLines & 2) != 0) bitCount++;
                    if ((combinedLines & 4) != 0) bitCount++;

                    // Counts only the L1 to L3 bits. An interrupt cluster covering L1 and L2 has 2
                    // bits, so it is reported as a Dip.
                    if (bitCount < 3)
                        type = EventType.Dip;
                }

                // Calcular worst (para DIP/INTERRUPT usar MIN, para SWELL usar MAX)
                float worstValue;
                // Uses the type after any downgrade. Swells keep the highest Worst, and dips and
                // interrupts keep the lowest.
                if (type == EventType.Swell)
                {
                    worstValue = cluster.Max(e => e.Worst);
                }
                else
                {
                    worstValue = cluster.Min(e => e.Worst);
                }

                // The merged event takes the smallest member Index and spans from the earliest
                // InTime to the latest OutTime. Its Value comes from the seed event, the earliest
                // in time order.
                var polyphaseEvent = new Event
                {
                    Index = cluster.Min(e => e.Index),
                    Time = cluster.Min(e => e.InTime),
                    InTime = cluster.Min(e => e.InTime),
                    OutTime = cluster.Max(e => e.OutTime),
                    Type = type,
                    InOut = EventMode.Out,
                    Line = MaskToLine(combinedLines),
                    Lines = combinedLines,
                    Period = cluster.Max(e => e.OutTime) - cluster.Min(e => e.InTime),
                    Value = cluster.First().Value,
                    Worst = worstValue,
                    Wave = cluster.Any(e => e.Wave),
                    Rms = cluster.Any(e => e.Rms),
                    IsPolyphase = true
                };

                result.Add(polyphaseEvent);
            }

            // Re-sorts because merged events start at the earliest InTime of their cluster.
            return result.OrderBy(e => e.Time).ToList();
        }
    }
}
