-- Veturis's static content (read by Core.HotelStaticData) and the booking records (written by Core.Audit.InsertBookingDetail).
CREATE TABLE IF NOT EXISTS veturis_hotels (
    hotelid text PRIMARY KEY,
    city text NOT NULL,
    url text,
    address text,
    latitude text,
    longitude text,
    categoryid text,
    description text
);

CREATE TABLE IF NOT EXISTS veturis_images (
    hotelid text NOT NULL REFERENCES veturis_hotels ON DELETE CASCADE,
    url text NOT NULL
);

CREATE TABLE IF NOT EXISTS veturis_facilities (
    hotelid text NOT NULL REFERENCES veturis_hotels ON DELETE CASCADE,
    name text NOT NULL,
    type text
);

CREATE TABLE IF NOT EXISTS booking_detail (
    id serial PRIMARY KEY,
    file_booking_id text,
    trace_id text,
    supplier text,
    user_name text,
    status text,
    supplier_rq text,
    supplier_rs text,
    book_rq text,
    book_rs text,
    source text,
    created_at timestamp NOT NULL DEFAULT now()
);
