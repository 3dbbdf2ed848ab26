/*
 * Carries an event tag and a dynamic payload under a fixed Guid id, and renders the payload as
 * text lines with password fields masked.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Text;

namespace Application.Infrastructure.EventBus {
    public class EventPackage {
        /// <summary>
        /// A new Guid is built once per package, so every read of Id gives the same value.
        /// </summary>
        public string Id { get; } = System.Guid.NewGuid().ToString();
        public EventTag Tag { get; set; }
        public dynamic Payload { get; set; }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            // Any other payload, null included, is written whole, and null prints as empty.
            if (Payload is ExpandoObject) {
                // Keys are tested through the dictionary view because reading a missing
                // ExpandoObject member throws.
                if (((IDictionary<string, object>)Payload).ContainsKey("TaskName")) {
                    sb.AppendLine(string.Format("TaskName: {0}", Payload.TaskName));
                }
                if (((IDictionary<string, object>)Payload).ContainsKey("Body")) {
                    if (Payload.Body is ExpandoObject) {
                        foreach (KeyValuePair<string, object> item in Payload.Body) {
                            var value = item.Value;
                            // Case-sensitive suffix test: "UserPassword" is masked, "password" and
                            // "PasswordHint" are not; only direct keys of Body are checked.
                            if (item.Key.EndsWith("Password"))
                                value = "********";

                            sb.AppendLine(string.Format("Body.{0}: {1}", item.Key, value));
                        }
                    } else {
                        sb.AppendLine(string.Format("Body: {0}", Payload.Body));
                    }
                }
            } else {
                sb.AppendLine(string.Format("Payload: {0}", Payload));
            }
            return sb.ToString();
        }
    }
}
