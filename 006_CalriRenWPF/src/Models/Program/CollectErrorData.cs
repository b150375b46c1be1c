using CalriRen.Serial;
using System;
using System.Collections.Generic;

namespace CalriRen.WPF.Models.Program {
    public class CollectErrorData {
        public string DateTodayUTC { get; set; }
        public string ScriptExpiry { get; set; }
        public string UserCulture { get; set; }
        public string UserErrorMessage { get; set; } = null;
        public List<ProtocolModel> Prescription { get; set; }
        public string LogOutput { get; set; }

        /// <summary>
        /// Null fields print as empty text and the prescription as JSON. ScriptExpiry and
        /// UserErrorMessage are not part of this text; each field gets its own line.
        /// </summary>
        public override string ToString() {
            return string.Format("Date:{0}{1}Culture:{2}{3}Prescription:{4}{5}Log:{6}",DateTodayUTC,Environment.NewLine,UserCulture,Environment.NewLine, Prescription == null ? null : CODE.Framework.Core.Utilities.JsonHelper.SerializeToRestJson(Prescription), Environment.NewLine, LogOutput);
        }
    }

}
