/*
 * The Entity Framework context for the order database: one DbSet per table, and seed rows for the
 * lookup tables that the order form and prices rely on. Detail tables such as PayslipDetails or
 * CardDetails hold CustomerId as a plain int with no navigation, so the model sets up no foreign
 * key to customers; lookups that have a navigation property are linked by naming convention.
 */
using Microsoft.EntityFrameworkCore;
using TortaVex.Models.Entities;

namespace TortaVex.Models
{
    public partial class Renberel_TortavexContext : DbContext
    {
        public Renberel_TortavexContext(DbContextOptions<Renberel_TortavexContext> options)
            : base(options)
        {
        }

        public virtual DbSet<AdditionalInformation> AdditionalInformation { get; set; }
        public virtual DbSet<CardDetails> CardDetails { get; set; }
        /// <summary>
        /// Mapped to the CardDetailsTO table by the attribute on the entity, not by this property's
        /// name.
        /// </summary>
        public virtual DbSet<CardDetailsTo> CardDetailsTo { get; set; }
        public virtual DbSet<CardTypeMaster> CardTypeMaster { get; set; }
        public virtual DbSet<CustomerMaster> CustomerMaster { get; set; }
        public virtual DbSet<DeliveryDetails> DeliveryDetails { get; set; }
        public virtual DbSet<DeliveryTypeMaster> DeliveryTypeMaster { get; set; }
        public virtual DbSet<EmployerMaster> EmployerMaster { get; set; }
        public virtual DbSet<ExtraDetails> ExtraDetails { get; set; }
        public virtual DbSet<ExtraItemMaster> ExtraItemMaster { get; set; }
        public virtual DbSet<InvoiceMaster> InvoiceMaster { get; set; }
        public virtual DbSet<ItemTypeMaster> ItemTypeMaster { get; set; }
        public virtual DbSet<OrderStatus> OrderStatus { get; set; }
        public virtual DbSet<P45details> P45details { get; set; }
        public virtual DbSet<P45itemMaster> P45itemMaster { get; set; }
        public virtual DbSet<P60details> P60details { get; set; }
        public virtual DbSet<P60itemMaster> P60itemMaster { get; set; }
        public virtual DbSet<PayslipDetails> PayslipDetails { get; set; }
        public virtual DbSet<PayslipItemTypeMaster> PayslipItemTypeMaster { get; set; }
        public virtual DbSet<PayslipTypeMaster> PayslipTypeMaster { get; set; }
        public virtual DbSet<SalaryAmountTypeMaster> SalaryAmountTypeMaster { get; set; }
        public virtual DbSet<SalaryTypeMaster> SalaryTypeMaster { get; set; }
        public virtual DbSet<TaxYearMaster> TaxYearMaster { get; set; }
        public virtual DbSet<TitleMaster> TitleMaster { get; set; }

        // The lookup rows that the order form lists and the controllers switch on; EnsureCreated writes them into a new database.
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Seed rows carry explicit keys, which HasData requires; stored rows refer to these
            // ids, so changing an id changes what those rows point to.
            modelBuilder.Entity<TitleMaster>().HasData(
                new TitleMaster { TitleId = 1, Title = "Mr" },
                new TitleMaster { TitleId = 2, Title = "Mrs" },
                new TitleMaster { TitleId = 3, Title = "Miss" },
                new TitleMaster { TitleId = 4, Title = "Ms" },
                new TitleMaster { TitleId = 5, Title = "Dr" });

            // Ids 1 to 4 have to stay equal to the orderType values InsertItemDetails branches on.
            modelBuilder.Entity<ItemTypeMaster>().HasData(
                new ItemTypeMaster { ItemTypeId = 1, ItemType = "Payslips and P60" },
                new ItemTypeMaster { ItemTypeId = 2, ItemType = "Payslips" },
                new ItemTypeMaster { ItemTypeId = 3, ItemType = "P60" },
                new ItemTypeMaster { ItemTypeId = 4, ItemType = "P45" });

            // SalaryAmountTypeId on the employer, P60 and P45 rows holds one of these two ids.
            modelBuilder.Entity<SalaryAmountTypeMaster>().HasData(
                new SalaryAmountTypeMaster { SalaryAmountTypeId = 1, SalaryAmountType = "Gross" },
                new SalaryAmountTypeMaster { SalaryAmountTypeId = 2, SalaryAmountType = "Net" });

            // How the salary is paid, held in EmployerMaster.SalaryTypeId.
            modelBuilder.Entity<SalaryTypeMaster>().HasData(
                new SalaryTypeMaster { SalaryTypeId = 1, SalaryType = "BACS" },
                new SalaryTypeMaster { SalaryTypeId = 2, SalaryType = "Cheque" },
                new SalaryTypeMaster { SalaryTypeId = 3, SalaryType = "Cash" });

            // Pay frequencies stored in PayslipDetails.PayslipTypeId.
            modelBuilder.Entity<PayslipTypeMaster>().HasData(
                new PayslipTypeMaster { PayslipTypeId = 1, PayslipType = "Weekly" },
                new PayslipTypeMaster { PayslipTypeId = 2, PayslipType = "Fortnightly" },
                new PayslipTypeMaster { PayslipTypeId = 3, PayslipType = "Four Weekly" },
                new PayslipTypeMaster { PayslipTypeId = 4, PayslipType = "Monthly" });

            // P60 rows store TaxYearId, so editing the text of an existing id changes the year
            // every stored P60 row refers to.
            modelBuilder.Entity<TaxYearMaster>().HasData(
                new TaxYearMaster { TaxYearId = 1, TaxYear = "2023/2024" },
                new TaxYearMaster { TaxYearId = 2, TaxYear = "2024/2025" },
                new TaxYearMaster { TaxYearId = 3, TaxYear = "2025/2026" });

            // Each charge appears twice, in the name text and in Price, and editing one leaves the
            // other unchanged; for example id 2 shows 9.95 in both.
            modelBuilder.Entity<DeliveryTypeMaster>().HasData(
                new DeliveryTypeMaster { DeliveryTypeId = 1, DeliveryTypeName = "1st Class Recorded Post (Free of Charge)", Price = 0 },
                new DeliveryTypeMaster { DeliveryTypeId = 2, DeliveryTypeName = "Next Day Guaranteed Delivery before 1.00 PM (Charge £ 9.95)", Price = 9.95 },
                new DeliveryTypeMaster { DeliveryTypeId = 3, DeliveryTypeName = "Next Day Guaranteed Delivery before 9.00 AM (Charge £ 19.95)", Price = 19.95 },
                new DeliveryTypeMaster { DeliveryTypeId = 4, DeliveryTypeName = "Saturday Guaranteed Delivery before 1.00 PM (Charge £ 14.95)", Price = 14.95 },
                new DeliveryTypeMaster { DeliveryTypeId = 5, DeliveryTypeName = "Overseas Delivery by Royal Mail Airsure (Charge £ 15.00)", Price = 15.00 });

            // Extras priced at 9.95 and 4.95.
            modelBuilder.Entity<ExtraItemMaster>().HasData(
                new ExtraItemMaster { ExtraItemId = 1, ExtraItemName = "Company Logo", Price = 9.95 },
                new ExtraItemMaster { ExtraItemId = 2, ExtraItemName = "Extra Copy", Price = 4.95 });

            // Only ids 1 and 16 are seeded; UpdateOrderStatus writes whatever id it is given.
            modelBuilder.Entity<OrderStatus>().HasData(
                new OrderStatus { OrderStatusId = 1, OrderStatusName = "New Orders" },
                new OrderStatus { OrderStatusId = 16, OrderStatusName = "Failed Orders" });

            // Card types 1 to 4, held in CardTypeId on both card tables.
            modelBuilder.Entity<CardTypeMaster>().HasData(
                new CardTypeMaster { CardTypeId = 1, CardType = "Visa" },
                new CardTypeMaster { CardTypeId = 2, CardType = "MasterCard" },
                new CardTypeMaster { CardTypeId = 3, CardType = "Maestro" },
                new CardTypeMaster { CardTypeId = 4, CardType = "Visa Debit" });

            // The single payslip item, with its Price and AdditionalCost as doubles.
            modelBuilder.Entity<PayslipItemTypeMaster>().HasData(
                new PayslipItemTypeMaster { PayslipItemTypeId = 1, PayslipItemType = "Payslips", Price = 35.00, AdditionalCost = 5.00 });

            // P60 and P45 each get one priced item, both at 30.00.
            modelBuilder.Entity<P60itemMaster>().HasData(
                new P60itemMaster { P60itemId = 1, P60itemName = "P60", Price = 30.00 });

            modelBuilder.Entity<P45itemMaster>().HasData(
                new P45itemMaster { P45itemId = 1, P45itemName = "P45", Price = 30.00 });
        }
    }
}
