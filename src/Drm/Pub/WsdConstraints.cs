using System;

namespace GarteRia.Drm.Pub
{
    /// <summary>
    /// 権利の制約情報。
    /// </summary>
    public class WsdConstraints
    {
        public class WsdTerm
        {
            /// <summary>
            /// 期間の開始日時。無い場合はnull。
            /// </summary>
            public DateTime? StartDateOrNull;

            /// <summary>
            /// 期間の終了日時。無い場合はnull。
            /// </summary>
            public DateTime? EndDateOrNull;
        }

        /// <summary>
        /// 期間の制約。
        /// </summary>
        public WsdTerm Term;
    }
}
