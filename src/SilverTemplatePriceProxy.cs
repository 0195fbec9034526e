/*
 * Typed view over a template price record: IDs, several amounts, contract and prolongation
 * periods, pricing text, start and end dates and an active flag, each read from or written to one
 * column of the wrapped entity. Country, currency, user type and the two dates use nullable casts,
 * the other IDs unbox as plain Guid, and numeric columns go through Convert.
 */
using System;
using Silver.BusinessEntities;
using Silver.BusinessControllers;

namespace Silver.BusinessControllers
{
	//*****************************************************************************
	//
	// SilverTemplatePriceProxy
	//
	//*****************************************************************************
	public class SilverTemplatePriceProxy: SilverCentralProxy
	{
		public SilverTemplatePriceProxy(SilverBusinessEntity silverBusinessEntity) : base(silverBusinessEntity.Data) { }

		public SilverTemplatePriceProxy(IBusinessEntity businessEntity) : base(businessEntity) { }

		public Guid TemplatePriceID
		{
			// Plain Guid unboxing: a null column throws here, unlike the nullable properties
			// below.
			get { return (Guid)Property(COLUMNNAME_TEMPLATEPRICE_TEMPLATEPRICEID).Value; }
			set { Property(COLUMNNAME_TEMPLATEPRICE_TEMPLATEPRICEID).Value = value; }
		}

		public Guid TemplateID
		{
			get { return (Guid)Property(COLUMNNAME_TEMPLATEPRICE_TEMPLATEID).Value; }
			set { Property(COLUMNNAME_TEMPLATEPRICE_TEMPLATEID).Value = value; }
		}

		public Guid? CountryID
		{
			// A null column gives null; a value of any type other than Guid throws
			// InvalidCastException.
			get { return (Guid?)Property(COLUMNNAME_TEMPLATEPRICE_COUNTRYID).Value; }
			set { Property(COLUMNNAME_TEMPLATEPRICE_COUNTRYID).Value = value; }
		}

		public Guid? CurrencyID
		{
			get { return (Guid?)Property(COLUMNNAME_TEMPLATEPRICE_CURRENCYID).Value; }
			set { Property(COLUMNNAME_TEMPLATEPRICE_CURRENCYID).Value = value; }
		}

		public Guid? UserTypeID
		{
			get { return (Guid?)Property(COLUMNNAME_TEMPLATEPRICE_USERTYPEID).Value; }
			set { Property(COLUMNNAME_TEMPLATEPRICE_USERTYPEID).Value = value; }
		}

		public double SalesPrice
		{
			get { return Convert.ToDouble(Property(COLUMNNAME_TEMPLATEPRICE_SALESPRICE).Value); }
			set { Property(COLUMNNAME_TEMPLATEPRICE_SALESPRICE).Value = value; }
		}

		public double LoginPrice
		{
			get { return Convert.ToDouble(Property(COLUMNNAME_TEMPLATEPRICE_LOGINPRICE).Value); }
			set { Property(COLUMNNAME_TEMPLATEPRICE_LOGINPRICE).Value = value; }
		}

		public double StartUpPrice
		{
			get { return Convert.ToDouble(Property(COLUMNNAME_TEMPLATEPRICE_STARTUPPRICE).Value); }
			set { Property(COLUMNNAME_TEMPLATEPRICE_STARTUPPRICE).Value = value; }
		}

		public double PricePerMonth
		{
			get { return Convert.ToDouble(Property(COLUMNNAME_TEMPLATEPRICE_PRICEPERMONTH).Value); }
			set { Property(COLUMNNAME_TEMPLATEPRICE_PRICEPERMONTH).Value = value; }
		}

		public double TerminationPrice
		{
			get { return Convert.ToDouble(Property(COLUMNNAME_TEMPLATEPRICE_TERMINATIONPRICE).Value); }
			set { Property(COLUMNNAME_TEMPLATEPRICE_TERMINATIONPRICE).Value = value; }
		}

		public int ContractPeriod
		{
			// Also through Convert, so a null period reads 0; a stored double is rounded to the
			// nearest int with halves going to the even number, so 2.5 gives 2 and 3.5 gives 4.
			get { return Convert.ToInt32(Property(COLUMNNAME_TEMPLATEPRICE_CONTRACTPERIOD).Value); }
			set { Property(COLUMNNAME_TEMPLATEPRICE_CONTRACTPERIOD).Value = value; }
		}

		public int ProlongationPeriod
		{
			get { return Convert.ToInt32(Property(COLUMNNAME_TEMPLATEPRICE_PROLONGATIONPERIOD).Value); }
			set { Property(COLUMNNAME_TEMPLATEPRICE_PROLONGATIONPERIOD).Value = value; }
		}

		public double DisplayPrice
		{
			// DisplayPrice is held in its own column and is not computed from the other amounts
			// here.
			get { return Convert.ToDouble(Property(COLUMNNAME_TEMPLATEPRICE_DISPLAYPRICE).Value); }
			set { Property(COLUMNNAME_TEMPLATEPRICE_DISPLAYPRICE).Value = value; }
		}

		public string PricingText
		{
			get { return Property(COLUMNNAME_TEMPLATEPRICE_PRICINGTEXT).ValueToString; }
			set { Property(COLUMNNAME_TEMPLATEPRICE_PRICINGTEXT).Value = value; }
		}

		public DateTime? StartDate
		{
			// Null gives null, so an unset start date stays distinguishable from any real date.
			get { return (DateTime?)Property(COLUMNNAME_TEMPLATEPRICE_STARTDATE).Value; }
			set { Property(COLUMNNAME_TEMPLATEPRICE_STARTDATE).Value = value; }
		}

		public DateTime? EndDate
		{
			get { return (DateTime?)Property(COLUMNNAME_TEMPLATEPRICE_ENDDATE).Value; }
			set { Property(COLUMNNAME_TEMPLATEPRICE_ENDDATE).Value = value; }
		}

		public bool Active
		{
			// True only when the stored value equals the mapping's true value.
			get { return GetBoolean(COLUMNNAME_TEMPLATEPRICE_ACTIVE); }
			set { SetBoolean(COLUMNNAME_TEMPLATEPRICE_ACTIVE, value); }
		}
	}
}
