/*
 * Turns a handled command into an XML reply and passes it to a send callback supplied at
 * construction. Each reply reuses the incoming command's name. It carries a result parameter
 * first, VC_CMD_RET_SUCCESS or VC_CMD_RET_FAIL, optionally followed by a detail string or by
 * parameters the caller supplies. The reply command is serialized with XmlSerializer into a
 * string, traced, and handed to the callback. The callback's boolean becomes the public method's
 * return value.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using Siemens.VirtualPlatform.Middleware;
using Siemens.VirtualPlatform.Middleware.OA;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;

// SAF - BTrace
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Class VMxOACommandResponder, implements interface <see cref="IResponse" /> 
    /// of the SVCCOACommLib
    /// </summary>
    public class VMxOACommandResponder : IResponse
    {
        /// <summary>
        /// Callback that receives the finished XML. If it is null, Send returns false for every
        /// reply.
        /// </summary>
        private Func<string, bool> _sendDelegate;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxOACommandResponder"/> class.
        /// </summary>
        public VMxOACommandResponder(Func<string, bool> sendDelegate)
        {
            _sendDelegate = sendDelegate;
        }

        #region IResponse

        /// <summary>
        /// Sends the response 
        /// </summary>
        /// <param name="cmd">The corresponding command</param>
        /// <param name="successful">True, if execution was successful</param>
        /// <returns>true, if response could be served successfully</returns>
        public bool SendResponse(
            command         cmd,
            bool            successful)
        {
            // A null detail means the reply carries only the result parameter.
            return this.SendResponse(cmd, null, successful);
        }

        /// <summary>
        /// Sends the response 
        /// </summary>
        /// <param name="cmd">The corresponding command</param>
        /// <param name="detailParamValue">Additional details for result parameter</param>
        /// <param name="successful">True, if execution was successful</param>
        /// <returns>true, if response could be served successfully</returns>
        public bool SendResponse(
            command           cmd,
            string            detailParamValue,
            bool              successful)
        {
            // Both checks return false without sending anything, so such input gets no reply.
            if (cmd == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "SendResponse: cmd parameter is null!");
                return false;
            }

            if (string.IsNullOrWhiteSpace(cmd.name))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "SendResponse: cmd name is not set!");
                return false;
            }
          
            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "COMMAND: {0}", cmd.name);

            command cmdResponse = this.CreateResponseCmd(cmd, detailParamValue, successful);

            // If serialization fails, CreateXMLResponse returns an empty string, which is still
            // traced and passed to the send callback.
            string response = this.CreateXMLResponse(cmdResponse);

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "XML response: {0}", response);

            return this.Send(response);
        }

        /// <summary>
        /// Sends the response 
        /// </summary>
        /// <param name="cmd">The corresponding command</param>
        /// <param name="lParams">Additional return parameters</param>
        /// <param name="successful">True, if execution was successful</param>
        /// <returns>true, if response could be served successfully</returns>
        public bool SendResponseWithReturnValues(
            command                              cmd,
            List<Siemens.VirtualCommisioning.SVCCOA.parameter> lParams,
            bool                                 successful)
        {
            command cmdResponse = new command();
            cmdResponse.name = cmd.name;
            // The list overload of CreateParameters places the caller's parameters after the
            // result parameter; a null list gives just the result.
            cmdResponse.parameter = this.CreateParameters(successful, lParams);

            string response = this.CreateXMLResponse(cmdResponse);

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "XML response: {0}", response);

            return this.Send(response);
        }

        #endregion

        #region Private methods

        private command CreateResponseCmd(
            command     cmd,
            string      detailParamValue,
            bool        successful)
        {
            return new command
            {
                name      = cmd.name,
                parameter = this.CreateParameters(successful, detailParamValue)
            };
        }

        private Siemens.VirtualCommisioning.SVCCOA.parameter[] CreateParameters(
            bool        successful,
            string      detailParamValue)
        {
            parameter[] lParams;

            // Create parameter object array
            if (detailParamValue == null)
            {
                lParams = new parameter[1]; // only standard param
            }
            else
            {
                // Example: successful false with detail "timeout" gives [RESULT=VC_CMD_RET_FAIL,
                // DETAILS=timeout]. Only null omits the detail, so an empty string still adds a
                // second parameter with an empty value.
                lParams = new parameter[2]; // standard param + detail param
                // Detail parameter
                lParams[1]         = new parameter();
                lParams[1].name    = "VC_CMD_PARAM_RETURN_DETAILS";
                lParams[1].type    = "string";
                lParams[1].Value   = detailParamValue;
            }
            // Standard command response parameter
            lParams[0]         = new parameter();
            // Index 0 is always the result parameter, whichever array size was chosen above.
            lParams[0].name    = "VC_CMD_PARAM_RETURN_RESULT";
            lParams[0].type    = "string";

            // Check command response
            if (successful)
            {
                lParams[0].Value = "VC_CMD_RET_SUCCESS";
            }
            else
            {
                lParams[0].Value = "VC_CMD_RET_FAIL";
            }

            return lParams;
        }

        private Siemens.VirtualCommisioning.SVCCOA.parameter[] CreateParameters(
            bool                               successful,
            List<Siemens.VirtualCommisioning.SVCCOA.parameter> lParams)
        {
            Siemens.VirtualCommisioning.SVCCOA.parameter[] resultParameters;

            // Create parameter object array
            if (lParams != null)
            {
                // One extra slot is reserved at the front. For a list of two parameters, the array
                // has length 3, CopyTo fills indices 1 and 2 in list order, and index 0 gets the
                // result parameter below. An empty list gives just the result parameter, as null
                // does.
                resultParameters = new Siemens.VirtualCommisioning.SVCCOA.parameter[lParams.Count + 1];
                lParams.CopyTo(resultParameters, 1);
            }
            else
            {
                resultParameters = new Siemens.VirtualCommisioning.SVCCOA.parameter[1]; // only standard param
            }

            // Standard command response parameter
            resultParameters[0]       = new Siemens.VirtualCommisioning.SVCCOA.parameter();
            resultParameters[0].name  = "VC_CMD_PARAM_RETURN_RESULT";
            resultParameters[0].type  = "string";

            // Check command response
            if (successful)
            {
                resultParameters[0].Value = "VC_CMD_RET_SUCCESS";
            }
            else
            {
                resultParameters[0].Value = "VC_CMD_RET_FAIL";
            }

            return resultParameters;
        }

        private string CreateXMLResponse(command cmd)
        {
            try
            {
                // Create XML element
                StringBuilder sb = new StringBuilder();

                // Because the writer targets a StringBuilder, the default XML declaration states
                // utf-16 encoding. Disposing the writer at the end of the block flushes it, which
                // is why the builder is read only afterwards.
                using (XmlWriter writer = XmlWriter.Create(sb))
                {
                    // The serializer is built from the runtime type of cmd; both callers pass a
                    // new command instance.
                    XmlSerializer serializer = new XmlSerializer(cmd.GetType());
                    serializer.Serialize(writer, cmd);
                }

                return sb.ToString();
            }
            catch (InvalidOperationException ex)
            {
                // XmlSerializer reports serialization problems as InvalidOperationException. Other
                // exception types are not caught and reach the caller.
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "CreateXMLResponse Exception: {0} : {1}", ex.ToString(), ex.Message);
                return "";
            }
        }

        private bool Send(string response)
        {
            // Without a callback the reply cannot be delivered; false is returned without a trace.
            if (_sendDelegate == null)
            {
                return false;
            }
            return _sendDelegate(response);
        }

        #endregion
    }
}
