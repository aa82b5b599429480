// Stand-in for HslCommunication's MQTT client: only the members AlbeRo calls, over MQTTnet.
// A failure comes back as a failed OperateResult, not as an exception.
using System;
using System.Threading.Tasks;
using MQTTnet;

namespace HslCommunication.MQTT
{
    /// <summary>
    /// Only AtMostOnce is defined in this stub, unlike HslCommunication, whose enum also has
    /// AtLeastOnce and ExactlyOnce.
    /// </summary>
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
    }

    public class MqttConnectionOptions
    {
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public TimeSpan KeepAlivePeriod { get; set; }
        public bool CleanSession { get; set; }
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
        public byte[] Payload { get; set; }
        public bool Retain { get; set; }
    }

    public class MqttClient
    {
        private readonly IMqttClient _client = new MqttClientFactory().CreateMqttClient();
        private readonly MqttConnectionOptions _options;

        public MqttClient(MqttConnectionOptions options)
        {
            _options = options;
        }

        public OperateResult ConnectServer()
        {
            return Run(() => _client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(_options.IpAddress, _options.Port)
                .WithKeepAlivePeriod(_options.KeepAlivePeriod).WithCleanSession(_options.CleanSession).Build()));
        }

        public OperateResult SubscribeMessage(string[] topics)
        {
            MqttClientSubscribeOptionsBuilder builder = new MqttClientSubscribeOptionsBuilder();
            foreach (string topic in topics)
            {
                builder.WithTopicFilter(topic);
            }
            return Run(() => _client.SubscribeAsync(builder.Build()));
        }

        public OperateResult PublishMessage(MqttApplicationMessage message)
        {
            return Run(() => _client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(message.Topic).WithPayload(message.Payload)
                .WithQualityOfServiceLevel((MQTTnet.Protocol.MqttQualityOfServiceLevel)message.QualityOfServiceLevel).WithRetainFlag(message.Retain).Build()));
        }

        public OperateResult ConnectClose()
        {
            return Run(() => _client.DisconnectAsync());
        }

        private static OperateResult Run(Func<Task> call)
        {
            try
            {
                call().GetAwaiter().GetResult();
                return new OperateResult { IsSuccess = true };
            }
            catch (Exception)
            {
                // A failure here carries only IsSuccess = false, unlike HslCommunication, whose
                // failed OperateResult also carries the error message.
                return new OperateResult { IsSuccess = false };
            }
        }
    }
}
