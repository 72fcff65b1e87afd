// Stand-in for the host framework's intelligence service types: the metadata suggestions that a
// variable's candidate values are made of, and the dashboard data that collects messages. Only
// the members this library calls. The real assemblies are not served by any package registry.
using System.Collections.Generic;
using MFilesAPI;

namespace MFiles.Extensibility.IntelligenceServices
{
    /// <summary>
    /// One suggested value for a named property, with the confidence of the suggestion.
    /// </summary>
    public abstract class MetadataSuggestion
    {
        public double Confidence { get; }

        // The name of the suggested property is taken as the host takes it; nothing here reads it.
        protected MetadataSuggestion(string name, double confidence)
        {
            Confidence = confidence;
        }
    }

    public class TextValueMetadataSuggestion : MetadataSuggestion
    {
        public string DisplayValue { get; }
        public TextValueMetadataSuggestion(string name, string value, double confidence) : base(name, confidence)
        {
            DisplayValue = value;
        }
    }

    public class BooleanValueMetadataSuggestion : MetadataSuggestion
    {
        public bool BooleanValue { get; }
        public BooleanValueMetadataSuggestion(string name, bool value, double confidence) : base(name, confidence)
        {
            BooleanValue = value;
        }
    }

    public class IntValueMetadataSuggestion : MetadataSuggestion
    {
        public int IntegerValue { get; }
        public IntValueMetadataSuggestion(string name, int value, double confidence) : base(name, confidence)
        {
            IntegerValue = value;
        }
    }

    public class DoubleValueMetadataSuggestion : MetadataSuggestion
    {
        public double DoubleValue { get; }
        public DoubleValueMetadataSuggestion(string name, double value, double confidence) : base(name, confidence)
        {
            DoubleValue = value;
        }
    }

    public class DateValueMetadataSuggestion : MetadataSuggestion
    {
        public ushort Year { get; }
        public ushort Month { get; }
        public ushort Day { get; }
        public DateValueMetadataSuggestion(string name, ushort year, ushort month, ushort day, double confidence) : base(name, confidence)
        {
            Year  = year;
            Month = month;
            Day   = day;
        }
    }

    public class TimeValueMetadataSuggestion : MetadataSuggestion
    {
        public ushort Hour { get; }
        public ushort Minute { get; }
        public ushort Second { get; }
        public TimeValueMetadataSuggestion(string name, ushort hour, ushort minute, ushort second, double confidence) : base(name, confidence)
        {
            Hour   = hour;
            Minute = minute;
            Second = second;
        }
    }

    public class VaultReferenceMetadataSuggestion : MetadataSuggestion
    {
        public ObjID ObjId { get; }
        public VaultReferenceMetadataSuggestion(string name, ObjID objId, double confidence) : base(name, confidence)
        {
            ObjId = objId;
        }
    }
}

namespace MFiles.Extensibility.Framework.IntelligenceServices
{
    /// <summary>
    /// Keeps every message added, in order, for the caller to read.
    /// </summary>
    public class IntelligenceServiceDashboardData
    {
        public List<string> Messages { get; } = new List<string>();

        public void AddMsg(string message)
        {
            Messages.Add(message);
        }
    }
}
