/*
 * Defines a data-contract sample entry that carries an ID, a sample type and an untyped value.
 */
using System;
using System.Runtime.Serialization;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
   /// <summary>
   /// The Int32, UInt32 and Int64 known types let the serializer handle Value when it holds one of
   /// them.
   /// </summary>
   [DataContract(Namespace = "http://vendor.example/vmx/datacontracts", Name = "IVMxSampleDataEntry")]
   [KnownType(typeof(System.Int32))]
   [KnownType(typeof(System.UInt32))]
   [KnownType(typeof(System.Int64))]
   public class MWSampleDataEntry:IVMxSampleDataEntryV1
   {
      [DataMember]
      public uint UniqueID { get; set; }

      [DataMember]
      public VMxSampleTypeEnum SampleType { set; get; }
      [DataMember]
      public object Value { set; get; }
   }
}
