namespace GarteRia.Drm.Pub
{
    public class WsdTerminalStorage
    {
        public interface WsdRightsStore
        {
            /// <summary>
            /// 権利の制約情報を取得する。
            /// </summary>
            /// <param name="contentUri">コンテンツUri または 特殊用途値 または Uri正規表現。</param>
            /// <param name="hideInterval">時間幅を示す期間情報の開始終了日時を秘匿する場合は真。</param>
            /// <returns>権利の制約情報。該当が無い場合はnull。</returns>
            WsdConstraints GetConstraintsOrNull(string contentUri, bool hideInterval);

            /// <summary>
            /// 保持するすべての権利を削除する。
            /// </summary>
            void RemoveAllRights();

            /// <summary>
            /// 権利を削除する。
            /// </summary>
            /// <param name="contentUri">コンテンツUri。</param>
            void RemoveRights(string contentUri);

            /// <summary>
            /// 制約が有効でない権利を削除する。
            /// </summary>
            /// <param name="contentUri">コンテンツUri。</param>
            void RemoveIneffectiveRights(string contentUri);
        }

        /// <summary>
        /// Always the same shared instance; every caller works on the same native rights storage.
        /// </summary>
        public static WsdRightsStore GetRightsStore()
        {
            return WsdRightsStoreImp.Singleton;
        }
    }
}
