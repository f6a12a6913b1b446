/*
 * Singleton that holds protobuf-net's default RuntimeTypeModel and a registry of extra base types
 * and their subtypes. Callers register types with AddExtraBaseType and AddExtraSubType.
 * IncludeExtraTypesInModel then adds each subtype under its base type at the next unused tag,
 * closes the registry and compiles the model. After that, registration throws
 * InvalidOperationException and repeat inclusion calls return at once. All three methods take
 * m_lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf.Meta;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
  public class ProtoBufTypeModelUtils : Singleton<ProtoBufTypeModelUtils>
  {
    public ProtoBufTypeModelUtils()
    {
      m_model = RuntimeTypeModel.Default;
    }

    private static SeverityTraceSource s_trace = new SeverityTraceSource("ProtoBufTypesUtils", SourceLevels.Error);
    
    private class ExtraTypeInfo
    {
      public ExtraTypeInfo()
      {
        SubTypes = new List<Type>();
      }

      public Type BaseType { get; set; }

      public List<Type> SubTypes { get; set; }
    }

    private readonly RuntimeTypeModel m_model;
    private bool m_extraTypesIncluded;
    /// <summary>
    /// Keyed by Type.ToString(), so two types whose names print the same share one entry.
    /// </summary>
    private Dictionary<string, ExtraTypeInfo> m_extraTypes = new Dictionary<string, ExtraTypeInfo>();
    private readonly object m_lock = new object();

    public RuntimeTypeModel Model => m_model;

    public bool ExtraTypesIncluded => m_extraTypesIncluded;

    public void AddExtraSubType(Type baseType, Type extraSubType)
    {
      lock(m_lock)
      {
        s_trace.TraceEvent(TraceEventType.Information, 0, "AddExtraSubType \"{0}\" for \"{1}\"", extraSubType, baseType);
        if (m_extraTypesIncluded)
        {
          throw new InvalidOperationException("Too late to add extra types for ProtoBuf!");
        }
        // The base type is registered first, so the lookup below finds its entry; a subtype that
        // is already listed is not added again.
        AddExtraBaseType(baseType);
        if (m_extraTypes.ContainsKey(baseType.ToString()))
        {
          var subTypeInfo = m_extraTypes[baseType.ToString()];
          if (!subTypeInfo.SubTypes.Contains(extraSubType))
          {
            subTypeInfo.SubTypes.Add(extraSubType);
          }
        }
      }
    }
    public void AddExtraBaseType(Type baseType)
    {
      lock(m_lock)
      {
        if (m_extraTypesIncluded)
        {
          throw new InvalidOperationException("Too late to add extra types for ProtoBuf!");
        }
        if (!m_extraTypes.ContainsKey(baseType.ToString()))
        {
          m_extraTypes.Add(baseType.ToString(), new ExtraTypeInfo { BaseType = baseType });
        }
      }
    }

    public void IncludeExtraTypesInModel()
    {
      lock(m_lock)
      {
        if (m_extraTypesIncluded)
        {
          return;
        }
  
        foreach (var extraTypeInfo in m_extraTypes.Values)
        {
          s_trace.TraceEvent(TraceEventType.Information, 0, "IncludeExtraTypesInModel for {0}", extraTypeInfo.BaseType.ToString());
          var baseType = m_model[extraTypeInfo.BaseType];
          if (baseType == null)
          {
            // A base type not yet in the model is added with default behaviour applied.
            baseType = m_model.Add(extraTypeInfo.BaseType, true);
          }
          // Tags are given out one after another in registration order: if the highest existing
          // tag is 4 and two subtypes are registered, they get 5 and 6.
          var nextFreeTag = GetNextFreeTag(baseType);
          foreach (var subType in extraTypeInfo.SubTypes)
          {
            s_trace.TraceEvent(TraceEventType.Information, 0, "IncludeExtraTypesInModel adding subtype {0} for {1}", subType.ToString(), extraTypeInfo.BaseType.ToString());
            baseType.AddSubType(nextFreeTag++, subType);
          }
        }
        // The flag is set before compiling, so the registry stays closed even if CompileAndTest
        // throws.
        m_extraTypesIncluded = true;
        CompileAndTest();
      }
    }

    private void CompileAndTest()
    {
      int tickCount = Environment.TickCount;
      m_model.CompileInPlace();
  
      // Select is lazy; the Aggregate below enumerates it, which looks up each of ValueEventArgs'
      // known types in the compiled model, and the elapsed TickCount milliseconds are logged.
      var types = ValueEventArgs.GetKnownTypes().Select(type => m_model[type]);
      types.Aggregate(0, (current, tmp) => current + tmp.GetHashCode());
  
      s_trace.TraceEvent(TraceEventType.Information, 0, "CompileAndTest Took {0}", Environment.TickCount - tickCount);
    }

    private int GetNextFreeTag(MetaType metaType)
    {
      // With no subtypes or fields the first free tag is 2, never 1.
      int freeTag = 1;
      // The result is one more than the highest field number or subtype tag: fields 1, 2 and 5
      // with a subtype at 10 give 11.
      foreach (var field in metaType.GetFields())
      {
        if (field.FieldNumber > freeTag)
        {
          freeTag = field.FieldNumber;
        }
      }
      foreach (var subType in metaType.GetSubtypes())
      {
        if (subType.FieldNumber > freeTag)
        {
          freeTag = subType.FieldNumber;
        }
      }
      return freeTag + 1;
    }
  }
}
