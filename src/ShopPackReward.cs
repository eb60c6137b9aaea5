/*
 * Holds the contents of a shop pack (an optional cyclist, bike part rewards and soft currency) and
 * converts them into an ItemsCollection keyed by item label. Soft currency is boosted by the
 * multiplier only when the pack has no cyclist.
 */
using System.Collections.Generic;
using Selrolor.Playlive.Entities;
using Selrolor.FenvaLin;
using Selrolor.TdF;
using FenvaLin;
using TdF.ResourcesManagement;

public class ShopPackReward
{
    public CyclistStaticData cyclistData { get; private set; }
    public List<BikePartItemReward> bikeParts { get; private set; }
    public uint softCurrency { get; private set; }
    public uint softCurrencyMultiplier { get; private set; }

    public ShopPackReward(CyclistStaticData _cyclist, List<BikePartItemReward> _bikeParts, uint _softCurrency, uint _softCurrencyMultiplier)
    {
        cyclistData = _cyclist;
        bikeParts = _bikeParts;
        softCurrency = _softCurrency;
        softCurrencyMultiplier = _softCurrencyMultiplier;
    }

    public uint GeneratedSoftCurrencySum()
    {
        // With softCurrency 100 and multiplier 2, no cyclist gives 100 + 200 = 300, while a pack
        // with a cyclist gives 100. A multiplier of 0 leaves the base amount.
        uint ret = softCurrency;
        if (cyclistData == null)
        {
            ret += softCurrency * softCurrencyMultiplier;
        }
        return ret;
    }

	
    public ItemsCollection GenerateItemCollection()
    {
        ItemsCollection ret = new ItemsCollection();
        if (cyclistData != null)
        {
            // The cyclist is added with a count of 1 only when the database resolves its id;
            // otherwise it is silently left out.
            CyclistItem ci = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId);
            if (ci != null)
                ret.Add(ci.label, 1);
        }

        uint generatedSoftCurrency = GeneratedSoftCurrencySum();

        if (bikeParts != null)
        {
            for (int i = 0; i < bikeParts.Count; i++)
            {
                // Null entries, entries with a quantity of 0 or less, and entries without an Item
                // are skipped. Entries sharing a label are summed, so quantities 3 and 2 become 5.
                if (bikeParts[i] != null && bikeParts[i].Quantity > 0 && bikeParts[i].Item != null)
                {
                    if (ret.ContainsKey(bikeParts[i].Item.label))
                        ret[ bikeParts[i].Item.label] += (uint)bikeParts[i].Quantity;
                    else
                    {
                        ret.Add(bikeParts[i].Item.label, (uint)bikeParts[i].Quantity);
                    }
                }
            }
        }
        // The soft currency entry is always added, even when the sum is 0.
        ret.Add("C_SOFT", generatedSoftCurrency);

        return ret;
    }
}
