/*
 * Plain data holders for AWS IoT registration. They hold the cloud-service settings, the
 * certificate and key reply and the thing reply parsed from the AWS CLI's JSON output, and the
 * settings object that is serialized and sent to the device. The property names are what
 * Newtonsoft matches against the JSON keys.
 */
namespace IIoTEnablement
{
    public class AWSCSInfo
    {

        public string ServerUrl { get; set; }
        public string RootCertificateFilePath { get; set; }
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
        public string Region { get; set; }
        public string Output { get; set; }
        public string PolicyArn { get; set; }

    }
    public class KeyPair
    {

        public string PublicKey { get; set; }

        public string PrivateKey { get; set; }

    }

    /// <summary>
    /// Filled by CreateCertificateOnAWS from the create-keys-and-certificate reply. Its
    /// certificateArn is the principal in both attach steps.
    /// </summary>
    public class AWSKeyInfo
    {

        public string certificateArn { get; set; }

        public string certificatePem { get; set; }

        public KeyPair keyPair { get; set; }

        public string certificateId { get; set; }

    }

    /// <summary>
    /// Filled by CreateThingOnAWS from the create-thing reply. Its thingName is read by
    /// AttachCertificateToThing.
    /// </summary>
    public class AWSThingInfo
    {

        public string thingArn { get; set; }

        public string thingName { get; set; }
        
    }

    /// <summary>
    /// Serialized by ApplyCertificateToDevice. Its three filename fields carry the multipart
    /// form-field names of the uploaded files, not file paths.
    /// </summary>
    public class AWSDeviceRegistrationInfo
    {

        public string mythingname { get; set; }

        public bool enable { get; set; }

        public string rootcafilename { get; set; }

        public bool sentbychange { get; set; }

        public string clientid { get; set; }

        public string topic { get; set; }

        public string payloadtype { get; set; }

        public string certificatefilename { get; set; }

        public string privatekeyfilename { get; set; }

        public string targethost { get; set; }

        public string port { get; set; }
    }
}
