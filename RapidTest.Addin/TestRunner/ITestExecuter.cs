/*
 * Declares a WCF service contract through which clients register and unregister by Guid and ask
 * the service to run a batch of test cases, receiving a string back.
 */
using System;
using System.ServiceModel;
using RapidTest.Addin.Descriptors;

using log4net;
using System.Reflection;


namespace RapidTest.TestRunner
{
    /// <summary>This is the contract interface which is exposed to clients</summary>
    [ServiceContract, Obfuscation(Feature = "renaming", ApplyToMembers=true)]
    public interface ITestExecuter
    {
        [OperationContract]
        string RunTests(TestCaseDescriptor[] testNames);

        [OperationContract]
        void Register(Guid clientID);

        [OperationContract]
        void UnRegister(Guid clientID);
    }
}
