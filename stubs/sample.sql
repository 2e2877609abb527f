-- Sample static content for the Veturis stand-in (stubs/hotels.xml): the city of Madrid with its hotels 1000-1003,
-- and hotel 1004, which the stand-in does not hold. Loaded by stubs/start.sh after db/schema.sql.
DELETE FROM veturis_hotels WHERE hotelid IN ('1000', '1001', '1002', '1003', '1004');

INSERT INTO veturis_hotels (hotelid, city, url, address, latitude, longitude, categoryid, description) VALUES
('1000', 'Madrid', 'https://images.example/1000/front.jpg', 'Puerta del Sol 5, 28013 Madrid', '40.4168', '-3.7038', '1', 'A hostel on the Puerta del Sol.'),
('1001', 'Madrid', 'https://images.example/1001/front.jpg', 'Plaza Mayor 3, 28012 Madrid', '40.4155', '-3.7074', '7', 'A four-star hotel on the Plaza Mayor.'),
('1002', 'Madrid', 'https://images.example/1002/front.jpg', 'Gran Via 40, 28013 Madrid', '40.4203', '-3.7058', '9', 'Suites on the Gran Via.'),
('1003', 'Madrid', 'https://images.example/1003/front.jpg', 'Calle de Alcala 90, 28009 Madrid', '40.4215', '-3.6803', '3', 'A small hostel by the Retiro park.'),
('1004', 'Madrid', 'https://images.example/1004/front.jpg', 'Calle Mayor 1, 28013 Madrid', '40.4169', '-3.7057', '5', 'A hotel that the stand-in does not hold.');

INSERT INTO veturis_images (hotelid, url) VALUES
('1001', 'https://images.example/1001/front.jpg'),
('1001', 'https://images.example/1001/room.jpg'),
('1002', 'https://images.example/1002/front.jpg'),
('1003', 'https://images.example/1003/front.jpg');

INSERT INTO veturis_facilities (hotelid, name, type) VALUES
('1001', 'Free WiFi', 'Hotel'),
('1001', 'Air conditioning', 'Room'),
('1002', 'Swimming pool', 'Hotel'),
('1003', 'Free WiFi', 'Hotel');
