-- Custom trip requests, offers and orders (PostgreSQL). Safe to apply again.
create table if not exists CustomTripRequest (
    Id bigserial primary key,
    TravellerId bigint not null default 0,
    Title text not null,
    FromCountry int not null,
    FromPlace int not null,
    ToCountry int not null,
    ToPlace int not null,
    StartDate timestamp not null,
    EndDate timestamp not null,
    Duration int not null,
    NumberOfGuest int not null,
    MinBudget double precision not null,
    MaxBudget double precision not null,
    PreferLanguage varchar(100) not null,
    TripType varchar(100) not null,
    AccomodationType varchar(100) not null,
    TransportType varchar(100) not null,
    Activities varchar(500) not null,
    Note varchar(1000) not null,
    IsBroadCast boolean not null,
    OperatorId bigint,
    Name text not null,
    Phone text not null,
    EmergencyPhone varchar(20) not null,
    Email text not null,
    Status text not null default 'Pending',
    CreatedDate timestamp not null default now()
);

create table if not exists CustomTripReqAttachment (
    Id bigserial primary key,
    ReqId bigint not null references CustomTripRequest (Id),
    AttachmentName text not null,
    AttachmentPath text not null,
    AttachmentType text not null,
    AttachmentSize int not null,
    MimeType text
);

create table if not exists CustomTripParticipent (
    Id bigserial primary key,
    ReqId bigint not null references CustomTripRequest (Id),
    OperatorId bigint not null,
    CreatedDate timestamp not null default now(),
    unique (ReqId, OperatorId)
);

create table if not exists CustomTripOffer (
    Id bigserial primary key,
    ParticipentId bigint not null references CustomTripParticipent (Id),
    OfferPrice double precision not null,
    Note varchar(1000) not null,
    TravellerComments varchar(500),
    Status text not null default 'Pending',
    Comment varchar(100),
    CreatedDate timestamp not null default now()
);

create table if not exists CustomTripOfferAttachment (
    Id bigserial primary key,
    OfferId bigint not null references CustomTripOffer (Id),
    AttachmentName text not null,
    AttachmentPath text not null,
    AttachmentType text not null,
    AttachmentSize int not null,
    MimeType text
);

create table if not exists OrderStatus (
    Id int primary key,
    Name text not null unique
);
insert into OrderStatus (Id, Name) values (1, 'Confirmed'), (2, 'Completed'), (3, 'Cancelled') on conflict do nothing;

create table if not exists Orders (
    Id bigserial primary key,
    ReqId bigint not null references CustomTripRequest (Id),
    OfferId bigint not null references CustomTripOffer (Id),
    TravellerId bigint not null,
    OperatorId bigint not null,
    Amount double precision not null,
    StatusId int not null references OrderStatus (Id),
    CreatedDate timestamp not null default now()
);

-- Packages come from the rest of the site; nothing in this code creates them.
create table if not exists Package (
    Id bigserial primary key,
    OperatorId bigint not null,
    Title text not null,
    Price double precision not null
);
